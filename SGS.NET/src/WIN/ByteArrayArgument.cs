namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an array of byte integers stored in a WIN file.
	/// </summary>
	public sealed class ByteArrayArgument : ArrayArgument<ByteArrayArgumentItem>
	{
		#region ' Construction '

		/// <summary>
		/// The element count must equal the value of the argument at elementCountArgumentIndex.
		/// </summary>
		internal ByteArrayArgument(string name, int elementCountArgumentIndex)
			: base(name, elementCountArgumentIndex, 0xFF)
		{
		}

		#endregion
	}
}
