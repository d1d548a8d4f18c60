/*
 * Encodes and decodes text as one byte per character, treating codes 0x00–0x7F and 0xA0–0xFF as
 * identical to their Unicode code points. Encoding rejects any character in 0x80–0x9F with an
 * ArgumentException, and decoding turns any byte in that range into '?'. Because the mapping is
 * one-to-one, every count method returns its input count once the range has been validated.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Norvelio.SGS
{
	/// <summary>
	/// An encoding class for ANSI-like strings. The lowest 256 Unicode codepoints are the same as Latin-1, except
	/// that characters in the control code block (0x0080 to 0x009F inclusive) can not be encoded, and bytes in
	/// that range are decoded as '?'.
	/// </summary>
	internal class AnsiEncoding : Encoding
	{
		#region ' Overridden Member Implementation '

		/// <summary>
		/// Returns count, one byte per character, after scanning the range only to validate it.
		/// Bounds are checked inside the loop, so a count of zero returns 0 without reading the
		/// array, and an overlong range throws only when the scan reaches chars.Length.
		/// </summary>
		public override int GetByteCount(char[] chars, int index, int count)
		{
			if (chars == null)
				throw new ArgumentNullException("chars");
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", "Count is less than zero.");

			int end = index + count;
			while (index < end)
			{
				if (index >= chars.Length)
					throw new ArgumentOutOfRangeException("count", "Array index plus count is greater than the number of characters available.");
				// Characters 0x80–0x9F have no byte in this encoding and fail here, not silently.
				if (chars[index] >= 0x0080 && chars[index] < 0x00A0)
					throw new ArgumentException("Unencodable character encountered.", "chars");
				index++;
			}

			return count;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			if (chars == null)
				throw new ArgumentNullException("chars");
			if (charIndex < 0)
				throw new ArgumentOutOfRangeException("charIndex", "Character array index is less than zero.");
			if (charCount < 0)
				throw new ArgumentOutOfRangeException("charCount", "Character count is less than zero.");
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (byteIndex < 0)
				throw new ArgumentOutOfRangeException("byteIndex", "Byte array index is less than zero.");
			
			int end = charIndex + charCount;
			while (charIndex < end)
			{
				if (charIndex >= chars.Length)
					throw new ArgumentOutOfRangeException("charCount", "Character array index plus count is greater than the number of characters available.");
				if (chars[charIndex] >= 0x0080 && chars[charIndex] < 0x00A0)
					throw new ArgumentException("Unencodable character encountered.", "chars");
				// The destination is checked before each write, so a short output array throws
				// ArgumentException rather than IndexOutOfRangeException.
				if (byteIndex >= bytes.Length)
					throw new ArgumentException("Insufficient number of bytes available for encoded string.", "bytes");
				
				bytes[byteIndex] = (byte)chars[charIndex];
				charIndex++;
				byteIndex++;
			}

			return charCount;
		}

		/// <summary>
		/// Every byte decodes to exactly one character, so this method only validates the range
		/// bounds.
		/// </summary>
		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", "Count is less than zero.");

			int end = index + count;
			while (index < end)
			{
				if (index >= bytes.Length)
					throw new ArgumentOutOfRangeException("count", "Array index plus count is greater than the number of bytes available.");
				index++;
			}

			return count;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (byteIndex < 0)
				throw new ArgumentOutOfRangeException("byteIndex", "Byte array index is less than zero.");
			if (byteCount < 0)
				throw new ArgumentOutOfRangeException("byteCount", "Byte count is less than zero.");
			if (chars == null)
				throw new ArgumentNullException("chars");
			if (charIndex < 0)
				throw new ArgumentOutOfRangeException("charIndex", "Character array index is less than zero.");

			// Bytes 0x80–0x9F decode to this character, so they cannot round-trip: encoding the
			// '?' again gives 0x3F.
			const char uc = '?';
			int end = byteIndex + byteCount;
			while (byteIndex < end)
			{
				char ch = uc;
				if (byteIndex >= bytes.Length)
					throw new ArgumentOutOfRangeException("byteCount", "Byte array index plus count is greater than the number of bytes available.");
				byte b = bytes[byteIndex];
				// For example, 0x41 gives 'A', 0xE9 gives U+00E9, and 0x85 keeps the '?'. Byte
				// values never make decoding fail; only the array bounds can.
				if (b < 0x80 || b >= 0xA0)
				{
					ch = (char)b;
				}
				byteIndex++;
				if (charIndex >= chars.Length)
					throw new ArgumentException("Insufficient number of characters available for decoded string.", "chars");
				chars[charIndex] = ch;
				charIndex++;
			}

			return byteCount;
		}

		/// <summary>
		/// The one-to-one mapping makes the maximum equal to the input count.
		/// </summary>
		public override int GetMaxByteCount(int charCount)
		{
			if (charCount < 0)
				throw new ArgumentOutOfRangeException("charCount", "Character count is less than zero.");
			return charCount;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			if (byteCount < 0)
				throw new ArgumentOutOfRangeException("byteCount", "Byte count is less than zero.");
			return byteCount;
		}

		#endregion
	}
}
