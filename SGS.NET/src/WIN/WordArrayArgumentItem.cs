/*
 * Holds one unsigned 16-bit array element, reading and writing it as two little-endian bytes and
 * accepting new values only as parsed strings between 0 and 0xFFFF.
 */
using System;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an item in an array of 16-bit integers stored in a WIN file.
	/// </summary>
	public sealed class WordArrayArgumentItem : ArrayArgumentItem
	{
		private int _value;

		#region ' Public Properties '

		public override string ValueString
		{
			// The "####0" format always prints at least one digit, so zero shows as "0", with no
			// grouping separators.
			get { return _value.ToString("####0", CultureInfo.InvariantCulture); }
		}

		#endregion

		public override int GetByteCount()
		{
			return 2;
		}

		public override byte[] GetBytes()
		{
			return new byte[] { (byte)(_value & 0xFF), (byte)(_value >> 8 & 0xFF) };
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (index >= bytes.Length - 1)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

			// No range check is needed here because two bytes can only produce 0 through 65535.
			_value = bytes[index] + (bytes[index + 1] << 8);
			return 2;
		}

		public override bool TrySetValue(object value)
		{
			// The value is parsed from its string form; anything that is not a string reaches
			// ParseNumber as null.
			int parsedValue = StringHelper.ParseNumber(value as string);
			// On rejection the previous value is left unchanged.
			if (parsedValue < 0x0000 || parsedValue > 0xFFFF)
				return false;

			_value = parsedValue;
			return true;
		}
	}
}
