/*
 * Argument holding a label name as text and encoding it as a 16-bit little-endian address.
 * GetBytes looks the name up in the label dictionary and writes 0xFFFF when there is no
 * dictionary, the name is missing, or the address falls outside 0 to 0xFFFF. ReadFromBytes turns
 * the two bytes back into hex text such as "0x1234", storing it through the base setter. Both
 * directions record the address in LastAddressResolved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
//----------
	public sealed class LabelArgument : Argument
	{
		private Dictionary<string, int> _labelDictionary = null;
		/// <summary>
		/// Stays 0xFFFF until GetBytes or ReadFromBytes runs.
		/// </summary>
		private int _lastAddressResolved = 0xFFFF;

	internal LabelArgument(string name) : base(name, string.Empty) {}

	internal LabelArgument(string name, Dictionary<string, int> labelDictionary) : base(name, string.Empty)
	{
		_labelDictionary = labelDictionary;
	}

	internal Dictionary<string, int> LabelDictionary
	{
		get { return _labelDictionary; }
		set { _labelDictionary = value; }
	}

	public int LastAddressResolved { get { return _lastAddressResolved; } }

	public override string ValueString
	{
		get
		{
			string ret = (string)this.Value;

			if(string.IsNullOrEmpty(ret))
			{
				ret = "<UNDEFINED>";
			}

			return ret;
		}
	}

	public override int GetByteCount() { return 2; }

	public override byte[] GetBytes()
	{
		int addr = 0xFFFF;

		if(_labelDictionary != null)
		{
			// ValueString is used as the key, so an empty value looks up "<UNDEFINED>".
			if(_labelDictionary.TryGetValue(ValueString, out addr))
			{
				if(addr < 0 || addr > 0xFFFF)
				{
					addr = 0xFFFF;
				}
			}
			else
			{
				addr = 0xFFFF;
			}
		}

		_lastAddressResolved = addr;
		byte[] ret = new byte[2];
		ret[0] = (byte)(addr & 0xFF);
		ret[1] = (byte)(addr >> 8 & 0xFF);
		return ret;
	}

	public override int ReadFromBytes(byte[] bytes, int index)
	{
		if(index < 0)
			throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");

		if(index >= bytes.Length - 1)
			throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

		// For example, bytes 34 12 give address 0x1234.
		int addr = bytes[index] +
		           (bytes[index + 1] << 8);

		// Calls the base setter directly, so the hex text skips the label-name check in this
		// class's TrySetValue.
		base.TrySetValue("0x" + addr.ToString("X4", CultureInfo.InvariantCulture));
		_lastAddressResolved = addr;
		return 2;
	}

	public override bool TryParse(string value)
	{
		if(string.IsNullOrEmpty(value))
			return false;

		string val = value.Trim();

		if(string.IsNullOrEmpty(val))
			return false;

		return this.TrySetValue(val);
	}

	public override bool TrySetValue(object value)
	{
		if(value == null)
			return false;

		try
		{
			// A value that is not a string throws InvalidCastException here, which is caught below
			// and returns false.
			string val = (string)value;

			if(string.IsNullOrEmpty(val))
				return false;

			val = val.Trim();

			if(!StringHelper.IsValidLabelName(val))
				return false;

			return base.TrySetValue(val);
		}
		catch(InvalidCastException) { return false; }
	}
	} // End of class LabelArgument
//----------
} // End of namespace Norvelio.SGS.WIN
