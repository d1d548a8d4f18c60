/*
 * Serialises a numeric instruction argument as two little-endian bytes, validating on read that
 * two bytes remain and that the base class accepts the assembled value.
 */
using System;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents a 16-bit integer argument, stored little-endian.
	/// </summary>
	public sealed class WordArgument : NumericArgument
	{
		#region ' Construction '

		internal WordArgument(string name, string format, int minValue, int maxValue)
			: base(name, format, minValue, maxValue)
		{
		}

		#endregion
		#region ' Overridden Member Implementation '

		public override int GetByteCount()
		{
			return 2;
		}

		public override byte[] GetBytes()
		{
			int value = (int)this.Value;
			// Low byte first, then the next 8 bits; bits above 16 are dropped, so a Value of
			// 0x1234 becomes { 0x34, 0x12 }.
			return new byte[] { (byte)(value & 0xFF), (byte)(value >> 8 & 0xFF) };
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			// Requires index + 1 to be in range, so a 4-byte array accepts index 2 but rejects
			// index 3.
			if (index >= bytes.Length - 1)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");
			// Bytes 0x34, 0x12 assemble to 0x1234 (4660); a false result from TrySetValue is
			// reported as an out-of-range value.
			if (!TrySetValue(bytes[index] + (bytes[index + 1] << 8)))
				throw new ArgumentOutOfRangeException("bytes", "Argument value outside of acceptable range.");

			return 2;
		}

		#endregion
	}
}
