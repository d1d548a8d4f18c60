/*
 * One item of the 0x5B array: two 16-bit words held as ints, read and written little-endian in 4
 * bytes and set from "low:high" text.
 */
using System;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an item in the double word array of opcode 0x5B: two 16-bit words, written as "0xLOW:0xHIGH".
	/// </summary>
	public sealed class Opcode5BArrayArgumentItem : ArrayArgumentItem
	{
		private int _low;
		private int _high;

		public override string ValueString
		{
			get
			{
				return "0x" + _low.ToString("X4", CultureInfo.InvariantCulture) + ":0x" +
					_high.ToString("X4", CultureInfo.InvariantCulture);
			}
		}

		public override int GetByteCount()
		{
			return 4;
		}

		public override byte[] GetBytes()
		{
			return new byte[] { (byte)(_low & 0xFF), (byte)(_low >> 8 & 0xFF), (byte)(_high & 0xFF), (byte)(_high >> 8 & 0xFF) };
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			// Needs four bytes from index: with 10 bytes, index 6 reads bytes 6 to 9 and index 7
			// is refused.
			if (index >= bytes.Length - 3)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

			_low = bytes[index] + (bytes[index + 1] << 8);
			_high = bytes[index + 2] + (bytes[index + 3] << 8);
			return 4;
		}

		public override bool TrySetValue(object value)
		{
			string text = value as string;
			if (text == null)
				return false;

			string[] words = text.Split(':');
			if (words.Length != 2)
				return false;

			// Each half must be a number from 0 to 0xFFFF; for example "0x1234:0x0001" gives the
			// bytes 34 12 01 00 and shows as 0x1234:0x0001.
			int low = StringHelper.ParseNumber(words[0]);
			int high = StringHelper.ParseNumber(words[1]);
			if (low < 0 || low > 0xFFFF || high < 0 || high > 0xFFFF)
				return false;

			_low = low;
			_high = high;
			return true;
		}
	}
}
