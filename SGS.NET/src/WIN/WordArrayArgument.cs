using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an array of 16-bit integer values stored in a WIN file.
	/// </summary>
	public sealed class WordArrayArgument : ArrayArgument<WordArrayArgumentItem>
	{
		#region ' Construction '

		/// <summary>
		/// Same construction as StringArrayArgument, passing the same 0xFF to the base.
		/// </summary>
		internal WordArrayArgument(string name, int elementCountArgumentIndex)
			: base(name, elementCountArgumentIndex, 0xFF)
		{
		}

		#endregion
	}
}
