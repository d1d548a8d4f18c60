namespace Norvelio.SGS
{
	/// <summary>
	/// Specifies the character set used when encoding a string.
	/// </summary>
	internal enum StringEncodingType
	{
		/// <summary>
		/// Explicit values keep each member's number fixed if members are reordered.
		/// </summary>
		Ansi = 0,
		Ascii = 1,
		ShiftJis = 2
	}
}
