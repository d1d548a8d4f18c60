namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an array of palette entries (index and color) stored in a WIN file.
	/// </summary>
	public sealed class PaletteArrayArgument : ArrayArgument<PaletteArrayArgumentItem>
	{
		#region ' Construction '

		/// <summary>
		/// The element count must equal the argument at elementCountArgumentIndex. Each entry is
		/// four bytes.
		/// </summary>
		internal PaletteArrayArgument(string name, int elementCountArgumentIndex)
			: base(name, elementCountArgumentIndex, 0xFF)
		{
		}

		#endregion
	}
}
