using System;
using System.Text;

namespace Norvelio.SGS
{
	internal partial class ShiftJisEncoding : Encoding
	{
		/// <summary>
		/// Lookup table indexed by a first byte: a one-element entry is the char for that byte
		/// alone, and a longer entry is the table for a two-byte pair, indexed by the second byte
		/// minus 0x40.
		/// </summary>
		private static readonly int[][] DECODING_ARRAY;

		/// <summary>
		/// Lookup table indexed by char code: a negative value means the char cannot be encoded,
		/// otherwise the high byte is the lead byte (zero for single-byte output) and the low byte
		/// is the final byte.
		/// </summary>
		private static readonly int[] ENCODING_ARRAY;

		public override int GetByteCount(char[] chars, int index, int count)
		{
			if (chars == null) throw new ArgumentNullException("chars");
			if (index < 0) throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (count < 0) throw new ArgumentOutOfRangeException("count", "Count is less than zero.");

			int byteCount = 0;
			int end = index + count;
			while (index < end)
			{
				// The range is checked per element as the loop reaches it, not up front, so an
				// over-long count throws only on reaching the end of the array.
				if (index >= chars.Length) throw new ArgumentOutOfRangeException("count", "Array index plus count is greater than the number of characters available.");
				int enc = ENCODING_ARRAY[chars[index]];
				if (enc < 0) throw new ArgumentException("Unencodable character encountered.", "chars");
				index++;

				// A two-byte value such as 0x8140 adds one extra byte here, while a single-byte
				// value such as 0x41 adds only the final increment.
				if (enc >= 0xff) byteCount++;
				byteCount++;
			}
			return byteCount;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			if (chars == null) throw new ArgumentNullException("chars");
			if (charIndex < 0) throw new ArgumentOutOfRangeException("charIndex", "Character array index is less than zero.");
			if (charCount < 0) throw new ArgumentOutOfRangeException("charCount", "Character count is less than zero.");
			if (bytes == null) throw new ArgumentNullException("bytes");
			if (byteIndex < 0) throw new ArgumentOutOfRangeException("byteIndex", "Byte array index is less than zero.");

			int byteCount = 0;
			int end = charIndex + charCount;
			while (charIndex < end)
			{
				// Chars before an out-of-range position have already been written to bytes when
				// this throws.
				if (charIndex >= chars.Length) throw new ArgumentOutOfRangeException("charCount", "Character array index plus count is greater than the number of characters available.");
				int enc = ENCODING_ARRAY[chars[charIndex]];
				if (enc < 0) throw new ArgumentException("Unencodable character encountered.", "chars");
				charIndex++;

				// For example, 0x8140 splits into 0x81 then 0x40, while 0x41 gives enc1 = 0, so
				// only 0x41 is written.
				byte enc1 = (byte)(enc >> 8);
				byte enc2 = (byte)(enc & 0xff);

				if (enc1 > 0)
				{
					// Output capacity is checked before every byte write, so a short buffer throws
					// part-way through and leaves earlier bytes written.
					if (byteIndex >= bytes.Length) throw new ArgumentException("Insufficient number of bytes available for encoded string.", "bytes");
					bytes[byteIndex] = enc1;
					byteIndex++;
					byteCount++;
				}

				if (byteIndex >= bytes.Length) throw new ArgumentException("Insufficient number of bytes available for encoded string.", "bytes");
				bytes[byteIndex] = enc2;
				byteIndex++;
				byteCount++;
			}
			return byteCount;
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			if (bytes == null) throw new ArgumentNullException("bytes");
			if (index < 0) throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (count < 0) throw new ArgumentOutOfRangeException("count", "Count is less than zero.");

			int charCount = 0;
			int end = index + count;
			while (index < end)
			{
				if (index >= bytes.Length) throw new ArgumentOutOfRangeException("count", "Array index plus count is greater than the number of bytes available.");
				int[] dec = DECODING_ARRAY[bytes[index]];
				// A lead byte with a multi-element mapping takes its next byte too, even past end;
				// this matches GetChars, which emits one '?' for a trailing lead byte.
				if (dec.Length > 1) index++;
				index++;
				charCount++;
			}
			return charCount;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			if (bytes == null) throw new ArgumentNullException("bytes");
			if (byteIndex < 0) throw new ArgumentOutOfRangeException("byteIndex", "Byte array index is less than zero.");
			if (byteCount < 0) throw new ArgumentOutOfRangeException("byteCount", "Byte count is less than zero.");
			if (chars == null) throw new ArgumentNullException("chars");
			if (charIndex < 0) throw new ArgumentOutOfRangeException("charIndex", "Character array index is less than zero.");

			int charCount = 0;
			int end = byteIndex + byteCount;
			while (byteIndex < end)
			{
				// '?' stays as the result when a lead byte has no second byte inside the range or
				// the second byte is below 0x40.
				char character = '?';
				if (byteIndex >= bytes.Length) throw new ArgumentOutOfRangeException("byteCount", "Byte array index plus count is greater than the number of bytes available.");
				byte dec1 = bytes[byteIndex];
				int[] mapping = DECODING_ARRAY[dec1];
				if (mapping.Length == 1)
				{
					character = (char)mapping[0];
				}
				else if (byteIndex + 1 < end)
				{
					byteIndex++;
					if (byteIndex >= bytes.Length) throw new ArgumentOutOfRangeException("byteCount", "Byte array index plus count is greater than the number of bytes available.");
					byte dec2 = bytes[byteIndex];
					// Both bytes are consumed even when the second byte is below 0x40 and '?' is
					// emitted, keeping one char per pair as GetCharCount assumes.
					if (dec2 >= 0x40)
					{
						// A second byte of 0x40 maps to element 0, and 0x41 maps to element 1.
						character = (char)mapping[dec2 - 0x40];
					}
				}
				byteIndex++;

				if (charIndex >= chars.Length) throw new ArgumentException("Insufficient number of characters available for decoded string.", "chars");
				chars[charIndex] = character;
				charIndex++;
				charCount++;
			}
			return charCount;
		}

		public override int GetMaxByteCount(int charCount)
		{
			if (charCount < 0) throw new ArgumentOutOfRangeException("charCount", "Character count is less than zero.");
			// The bound is two bytes per char, because no table value produces more than a lead
			// byte and a final byte.
			return charCount * 2;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			if (byteCount < 0) throw new ArgumentOutOfRangeException("byteCount", "Byte count is less than zero.");
			// The bound is one char per byte, reached when every byte maps through a
			// single-element entry.
			return byteCount;
		}
	}
}
