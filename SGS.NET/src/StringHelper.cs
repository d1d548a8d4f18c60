using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Norvelio.SGS
{
	/// <summary>
	/// Provides the string handling shared by the WIN program compiler and the SGS file formats.
	/// </summary>
	internal static class StringHelper
	{
		/// <summary>
		/// The text passed to ExtractLiteralSubstrings must not already contain these two control
		/// characters. ReinsertLiteralSubstrings replaces any matching sequence, not just the ones
		/// it created.
		/// </summary>
		private const char PLACEHOLDER_BEGIN = '\u0001';
		private const char PLACEHOLDER_END = '\u0002';

		private static readonly Encoding ANSI_ENCODING = new AnsiEncoding();
		private static readonly Encoding ASCII_ENCODING = new AsciiEncoding();
		private static readonly Encoding SHIFTJIS_ENCODING = new ShiftJisEncoding();

		#region ' Literal Substrings '

		/// <summary>
		/// Replaces each quoted literal in the specified text, quotation marks included, with a placeholder that
		/// contains no whitespace, separator or bracket character.
		/// </summary>
		/// <param name="value">The text that contains the literals.</param>
		/// <param name="literals">Receives the literals, in the order of their placeholders.</param>
		/// <returns>The text with its literals replaced by placeholders.</returns>
		public static string ExtractLiteralSubstrings(string value, out List<string> literals)
		{
			literals = new List<string>();
			StringBuilder result = new StringBuilder(value.Length);
			int index = 0;
			while (index < value.Length)
			{
				if (value[index] != '"')
				{
					result.Append(value[index]);
					index++;
					continue;
				}

				// A backslash skips the character after it, so \" does not end the literal. A
				// literal with no closing quote runs to the end of the text.
				int end = index + 1;
				while (end < value.Length && value[end] != '"')
				{
					if (value[end] == '\\')
						end++;
					end++;
				}
				// This takes in the closing quote. The clamp covers a literal that is unterminated
				// or ends in a lone backslash, where end can pass the length.
				end = Math.Min(end + 1, value.Length);

				result.Append(PLACEHOLDER_BEGIN);
				result.Append(literals.Count.ToString(CultureInfo.InvariantCulture));
				result.Append(PLACEHOLDER_END);
				literals.Add(value.Substring(index, end - index));
				index = end;
			}

			return result.ToString();
		}

		/// <summary>
		/// Puts the literals that <see cref="ExtractLiteralSubstrings"/> took out back in place of their placeholders.
		/// </summary>
		/// <param name="value">The text that contains placeholders.</param>
		/// <param name="literals">The literals that the placeholders stand for.</param>
		/// <returns>The text with its placeholders replaced by literals.</returns>
		public static string ReinsertLiteralSubstrings(string value, List<string> literals)
		{
			// Each placeholder has a delimiter on both sides, so the one for 1 never matches
			// inside the one for 10.
			for (int i = literals.Count - 1; i >= 0; i--)
			{
				value = value.Replace(PLACEHOLDER_BEGIN + i.ToString(CultureInfo.InvariantCulture) + PLACEHOLDER_END, literals[i]);
			}

			return value;
		}

		#endregion
		#region ' Parsing '

		public static bool ContainsWhitespace(string value)
		{
			foreach (char c in value)
			{
				if (Char.IsWhiteSpace(c))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified text can be used as a label: letters, digits and underscores only.
		/// </summary>
		public static bool IsValidLabelName(string value)
		{
			if (String.IsNullOrEmpty(value))
				return false;

			foreach (char c in value)
			{
				if (!Char.IsLetterOrDigit(c) && c != '_')
					return false;
			}

			return true;
		}

		/// <summary>
		/// Parses a decimal or hexadecimal (0x prefixed) number.
		/// </summary>
		/// <returns>The parsed number, or -1 if the text is not a number.</returns>
		public static int ParseNumber(string value)
		{
			if (value == null)
				return -1;

			string text = value.Trim();
			// NumberStyles.None allows no sign or spaces, so negative input gives -1. The result
			// therefore never clashes with a valid value. For example, "0x1F" gives 31 and "-5"
			// gives -1.
			NumberStyles style = NumberStyles.None;
			if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				text = text.Substring(2);
				style = NumberStyles.AllowHexSpecifier;
			}

			long result;
			// Values above Int32.MaxValue, such as 0x80000000, are rejected rather than wrapped.
			if (!Int64.TryParse(text, style, CultureInfo.InvariantCulture, out result) || result > Int32.MaxValue)
				return -1;

			return (int)result;
		}

		#endregion
		#region ' Encoded Strings '

		/// <summary>
		/// Encodes the specified string as a zero-terminated string. Where escapes are allowed, an escaped
		/// quotation mark (\") is stored as a plain one.
		/// </summary>
		/// <exception cref="ArgumentException">The string can not be encoded in the target character set.</exception>
		public static byte[] GetEncodedBytes(string value, bool allowEscapes, StringEncodingType encodingType)
		{
			if (allowEscapes)
			{
				// This undoes the escaping that GetEncodedString applies.
				value = value.Replace("\\\"", "\"");
			}

			byte[] encoded = GetEncoding(encodingType).GetBytes(value);
			// The new array starts zeroed, so the extra last byte is the terminator. For example,
			// "AB" gives 3 bytes.
			byte[] result = new byte[encoded.Length + 1];
			encoded.CopyTo(result, 0);
			return result;
		}

		public static int GetEncodedByteCount(string value, bool allowEscapes, StringEncodingType encodingType)
		{
			return GetEncodedBytes(value, allowEscapes, encodingType).Length;
		}

		/// <summary>
		/// Decodes a zero-terminated string. Where escapes are allowed, a quotation mark is escaped (\").
		/// </summary>
		/// <returns>The number of bytes used, the terminator included.</returns>
		/// <exception cref="ArgumentException">The string has no terminator or contains bytes that can not be decoded.</exception>
		public static int GetEncodedString(byte[] bytes, int index, out string value, bool allowEscapes, StringEncodingType encodingType)
		{
			// The search for the terminator starts at index, not at the start of the array.
			int end = Array.IndexOf(bytes, (byte)0x00, index);
			if (end < 0)
				throw new ArgumentException("String terminator not found.", "bytes");

			Encoding encoding = GetEncoding(encodingType);
			value = encoding.GetString(bytes, index, end - index);

			// Encoding the decoded text again and comparing it with the source bytes catches bytes
			// that the decoder replaced with fallback characters.
			byte[] encoded = encoding.GetBytes(value);
			bool decoded = (encoded.Length == end - index);
			for (int i = 0; decoded && i < encoded.Length; i++)
			{
				decoded = (encoded[i] == bytes[index + i]);
			}
			if (!decoded)
				throw new ArgumentException("String contains bytes that can not be decoded.", "bytes");

			if (allowEscapes)
			{
				value = value.Replace("\"", "\\\"");
			}

			// The count includes the terminator. For example, A, B, 0 returns 3, so callers can
			// move past the whole string.
			return end - index + 1;
		}

		private static Encoding GetEncoding(StringEncodingType encodingType)
		{
			switch (encodingType)
			{
				case StringEncodingType.Ascii:
					return ASCII_ENCODING;
				case StringEncodingType.ShiftJis:
					return SHIFTJIS_ENCODING;
				// Any encoding type other than Ascii or ShiftJis uses the ANSI encoding.
				default:
					return ANSI_ENCODING;
			}
		}

		#endregion
	}
}
