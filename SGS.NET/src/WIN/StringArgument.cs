/*
 * Holds a text argument whose byte form depends on two flags fixed at construction. When Shift-JIS
 * is allowed, encoding uses ShiftJis; otherwise it uses Ascii. The escape flag is passed to every
 * StringHelper call, and encoding errors are rethrown as InvalidOperationException naming the
 * string. Parsing trims the text, turns literal newlines and tabs into escape text, and strips one
 * pair of surrounding quotes.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents a block of text stored in a WIN file.
	/// </summary>
	public sealed class StringArgument : Argument
	{
		/// <summary>
		/// Both flags are read-only after construction, so encoding and decoding for one instance
		/// always use the same rules.
		/// </summary>
		private bool _allowEscapes;
		private bool _allowShiftJIS;

		#region ' Construction '

		internal StringArgument(string name, bool allowEscapes, bool allowShiftJIS)
			: base(name, String.Empty)
		{
			_allowEscapes = allowEscapes;
			_allowShiftJIS = allowShiftJIS;
		}


		#endregion
		#region ' Public Properties '

		public bool AllowEscapes
		{
			get { return _allowEscapes; }
		}
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		public bool AllowShiftJIS
		{
			get { return _allowShiftJIS; }
		}

		/// <summary>
		/// Wraps the value in quotes, so a null or empty value shows as "" and hello shows as
		/// "hello".
		/// </summary>
		public override string ValueString
		{
			get
			{
				string stringValue = (string)Value;
				if (String.IsNullOrEmpty(stringValue))
				{
					return "\"\"";
				}
				else
				{
					return "\"" + stringValue + "\"";
				}
			}
		}

		#endregion

		public override int GetByteCount()
		{
			try
			{
				// Any ArgumentException from the helper, including its subclasses, is rewrapped,
				// so callers only need to handle InvalidOperationException.
				return StringHelper.GetEncodedByteCount((string)Value, _allowEscapes, _allowShiftJIS ? StringEncodingType.ShiftJis : StringEncodingType.Ascii);
			}
			catch (ArgumentException ex)
			{
				throw new InvalidOperationException("String '" + Value + "' can not be encoded in the target character set.", ex);
			}
		}

		public override byte[] GetBytes()
		{
			try
			{
				return StringHelper.GetEncodedBytes((string)Value, _allowEscapes, _allowShiftJIS ? StringEncodingType.ShiftJis : StringEncodingType.Ascii);
			}
			catch (ArgumentException ex)
			{
				throw new InvalidOperationException("String '" + Value + "' can not be encoded in the target character set.", ex);
			}
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (index >= bytes.Length)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");
			
			string value;
			// Returns the helper's count of consumed bytes, not the string length, so the caller
			// can advance past multi-byte characters or terminators.
			int bytesRead = StringHelper.GetEncodedString(bytes, index, out value, _allowEscapes, _allowShiftJIS ? StringEncodingType.ShiftJis : StringEncodingType.Ascii);
			TrySetValue(value);
			return bytesRead;
		}

		public override bool TryParse(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return TrySetValue(String.Empty);
			}
			else
			{
				// strip off quotation marks around string, if any
				value = value.Trim().Replace("\n", "\\n").Replace("\t", "\\t");
				// The length check keeps a lone quote from being stripped into an invalid
				// substring. A value of "" becomes the empty string.
				if (value.Length >= 2 && value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
				{
					value = value.Substring(1, value.Length - 2);
				}

				return TrySetValue(value);
			}
		}

		public override bool TrySetValue(object value)
		{
			// Null is rejected; any other object is stored as its ToString text, so the integer 5
			// becomes "5".
			if (value == null)
				return false;
			return base.TrySetValue(value.ToString());
		}
	}
}
