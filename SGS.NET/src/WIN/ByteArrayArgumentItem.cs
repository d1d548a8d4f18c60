/*
 * Holds one array element as a single byte, which is always one byte long on the wire. The
 * constructor and the Value setter reject zero. ReadFromBytes, TryParse and TrySetValue accept any
 * value from 0 to 255.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an item in an array of byte integers stored in a WIN file.
	/// </summary>
	public sealed class ByteArrayArgumentItem : ArrayArgumentItem
	{
		/// <summary>
		/// Defaults to 0x01, the smallest value the constructor and setter allow.
		/// </summary>
		private byte _value;

		#region ' Construction '

		public ByteArrayArgumentItem()
		{
			_value = 0x01;
		}

		public ByteArrayArgumentItem(byte value)
		{
			if (value == 0x00)
				throw new ArgumentOutOfRangeException("value", "Value can not be zero.");
			_value = value;
		}

		#endregion
		#region ' Public Properties '

		public byte Value
		{
			get { return _value; }
			set 
			{
				if (value == 0x00)
					throw new ArgumentOutOfRangeException("value", "Value can not be zero.");
				_value = value;
			}
		}

		public override string ValueString
		{
			// Always two uppercase hex digits, so 10 gives "0x0A".
			get { return "0x" + _value.ToString("X2", CultureInfo.InvariantCulture); }
		}

		#endregion

		public override int GetByteCount()
		{
			return 1;
		}

		public override byte[] GetBytes()
		{
			return new byte[] { _value };
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
			if (index >= bytes.Length)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");
			
			_value = bytes[index];
			// Consumes exactly one byte, and callers advance by this amount.
			return 1;
		}

		/// <summary>
		/// An out-of-range number returns false and leaves the current value unchanged.
		/// </summary>
		public override bool TryParse(string value)
		{
			int parsedValue = StringHelper.ParseNumber(value);
			if (parsedValue < 0x00 || parsedValue > 0xFF)
				return false;
			return TrySetValue(parsedValue);
		}

		/// <summary>
		/// Conversion failures of any of the three caught kinds become false instead of exceptions.
		/// For example, "300" converts but fails the range check, a non-numeric string throws
		/// FormatException, and both return false with the value untouched.
		/// </summary>
		public override bool TrySetValue(object value)
		{
			if (value == null)
				return false;
			
			try
			{
				int parsedValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
				if (parsedValue < 0x00 || parsedValue > 0xFF)
					return false;
				_value = (byte)parsedValue;
				return true;
			}
			catch (InvalidCastException)
			{
				return false;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
		}
	}
}
