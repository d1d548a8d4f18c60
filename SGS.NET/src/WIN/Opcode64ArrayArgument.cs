namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents the array of palette entries of the palette shift operation (opcode 0x64).
	/// </summary>
	public sealed class Opcode64ArrayArgument : ArrayArgument<PaletteArrayArgumentItem>
	{
		#region ' Construction '

		/// <summary>
		/// Shares PaletteArrayArgumentItem with PaletteArrayArgument, so each entry has the same
		/// four-byte layout.
		/// </summary>
		internal Opcode64ArrayArgument(string name, int elementCountArgumentIndex)
			: base(name, elementCountArgumentIndex, 0xFF)
		{
		}

		#endregion
	}
}
