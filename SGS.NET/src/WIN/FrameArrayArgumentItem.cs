/*
 * One frame entry, with a frame index of 1 to 255 and a cycle count of 0 to 255, encoded as those
 * two bytes in that order and written as text in the form "index:cycles". Index zero is refused
 * everywhere because FrameArrayArgument reads a zero at an item's start as the end of the list.
 * TrySetValue accepts only strings and changes nothing unless both numbers are in range.
 */
using System;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
//----------
	public sealed class FrameArrayArgumentItem : ArrayArgumentItem
	{
		private byte _index;
		private byte _cycles;

	/// <summary>
	/// Defaults keep the nonzero index rule.
	/// </summary>
	public FrameArrayArgumentItem() { _index = 1; _cycles = 1; }

	public FrameArrayArgumentItem(byte index, byte cycles)
	{
		if(index == 0)
			throw new ArgumentOutOfRangeException("index", "Frame index can not be zero.");

		_index = index;
		_cycles = cycles;
	}

	public byte Cycles
	{
		get { return _cycles; }
		set { _cycles = value; }
	}

	public byte Index
	{
		get { return _index; }
		set
		{
			if(value == 0)
				throw new ArgumentOutOfRangeException("value", "Frame index can not be zero.");

			_index = value;
		}
	}

	public override string ValueString
	{
		get { return _index.ToString("##0", CultureInfo.InvariantCulture) + ":" +
			             _cycles.ToString("##0", CultureInfo.InvariantCulture); }
	}

	public override int GetByteCount() { return 2; }

	public override byte[] GetBytes()
	{
		byte[] ret = new byte[2];
		ret[0] = _index;
		ret[1] = _cycles;
		return ret;
	}

	public override int ReadFromBytes(byte[] bytes, int index)
	{
		if(index < 0)
			throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");

		// At least two bytes must remain: the index byte and the one after it.
		if(index >= bytes.Length - 1)
			throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

		if(bytes[index] == 0)
			throw new ArgumentException("Frame index can not be zero.", "bytes");

		_index = bytes[index];
		_cycles = bytes[index + 1];
		return 2;
	}

	public override bool TryParse(string value) { return this.TrySetValue(value); }

	public override bool TrySetValue(object value)
	{
		string val = value as string;

		if(val != null)
		{
			// Colons and commas become spaces, so "3:10", "3,10" and "3 10" all give index 3 and
			// cycles 10; tab and ideographic space also separate.
			string[] list = val.Replace(':', ' ').Replace(',', ' ').Trim().Split(
				new char[] {' ', '\u3000', '\t'}, StringSplitOptions.RemoveEmptyEntries);

			if(list.Length != 2)
				return false;

			int index = StringHelper.ParseNumber(list[0]);

			// "0:5" fails here because the index must be at least 1.
			if(index < 1 || index > 0xFF)
				return false;

			int cycles = StringHelper.ParseNumber(list[1]);

			if(cycles < 0 || cycles > 0xFF)
				return false;

			_index = (byte)index;
			_cycles = (byte)cycles;
			return true;
		}
		else return false;
	}

	} // End of class FrameArrayArgumentItem
//----------
} // End of namespace Norvelio.SGS.WIN
