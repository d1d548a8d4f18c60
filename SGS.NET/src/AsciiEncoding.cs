using System;

namespace Norvelio.SGS
{
	/// <summary>
	/// An encoding class for ASCII strings. Only the lowest 128 Unicode codepoints can be encoded, and bytes
	/// outside that range are decoded as '?'.
	/// </summary>
	internal class AsciiEncoding : AnsiEncoding
	{
		#region ' Overridden Member Implementation '

		public override int GetByteCount(char[] chars, int index, int count)
		{
			int byteCount = base.GetByteCount(chars, index, count);
			// Any char at or above 0x80 fails the whole call. Such chars are never substituted.
			for (int i = index; i < index + count; i++)
			{
				if (chars[i] >= 0x0080)
					throw new ArgumentException("Unencodable character encountered.", "chars");
			}

			return byteCount;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			// This call is made only for its range check, so unencodable input throws before
			// anything is written to bytes.
			GetByteCount(chars, charIndex, charCount);
			return base.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			int charCount = base.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
			// Byte i is mapped to char i, one char per byte, and only the high bytes are replaced
			// after base decoding.
			for (int i = 0; i < byteCount; i++)
			{
				if (bytes[byteIndex + i] >= 0x80)
					chars[charIndex + i] = '?';
			}

			return charCount;
		}

		#endregion
	}
}
