namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents the double word array of the buffer properties operation (opcode 0x5B).
	/// </summary>
	public sealed class Opcode5BArrayArgument : ArrayArgument<Opcode5BArrayArgumentItem>
	{
		#region ' Construction '

		/// <summary>
		/// The element count must match the argument at elementCountArgumentIndex. Items are
		/// Opcode5BArrayArgumentItem.
		/// </summary>
		internal Opcode5BArrayArgument(string name, int elementCountArgumentIndex)
			: base(name, elementCountArgumentIndex, 0xFF)
		{
		}

		#endregion
	}
}
