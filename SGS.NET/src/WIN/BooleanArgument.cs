/*
 * A numeric argument limited to 0 and 1, formatted in decimal and stored as exactly one byte.
 */
using System;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents a boolean argument, stored as one byte of 0 or 1.
	/// </summary>
	public sealed class BooleanArgument : NumericArgument
	{
		#region ' Construction '

		internal BooleanArgument(string name)
			: base(name, "0", 0, 1)
		{
		}

		#endregion
		#region ' Overridden Member Implementation '

		public override int GetByteCount()
		{
			return 1;
		}

		public override byte[] GetBytes()
		{
			return new byte[] { (byte)(int)this.Value };
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (index >= bytes.Length)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");
			// The raw byte is passed as a byte, which NumericArgument accepts; any value other
			// than 0 or 1 is rejected and thrown as out of range.
			if (!TrySetValue(bytes[index]))
				throw new ArgumentOutOfRangeException("bytes", "Argument value outside of acceptable range.");

			return 1;
		}

		#endregion
	}
}
