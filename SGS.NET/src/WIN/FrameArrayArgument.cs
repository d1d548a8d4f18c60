/*
 * Argument holding a list of two-byte frame items followed by a single zero byte. A zero can end
 * the list because an item's first byte, the frame index, is never zero.
 */
using System;
using System.Collections.Generic;

namespace Norvelio.SGS.WIN
{
//----------
	public sealed class FrameArrayArgument : ArrayArgument<FrameArrayArgumentItem>
	{

	internal FrameArrayArgument(string name) : base(name, -1, int.MaxValue) {}

	public override int GetByteCount() { return base.GetByteCount() + 1; } // Add one for array terminator

	public override byte[] GetBytes()
	{
		List<byte> ret = new List<byte>();
		ret.AddRange(base.GetBytes());
		ret.Add(0); // Array terminator

		return ret.ToArray();
	}

	public override int ReadFromBytes(byte[] bytes, int index)
	{
		if(index < 0)
			throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");

		int origIndex = index;
		List<FrameArrayArgumentItem> items = new List<FrameArrayArgumentItem>();

		while(true)
		{
			if(index >= bytes.Length)
				throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

			// The zero is checked at the start of each item, so bytes 03 05 07 02 00 give two
			// items.
			if(bytes[index] == 0) // Array terminator
				break;

			FrameArrayArgumentItem item = new FrameArrayArgumentItem();
			index += item.ReadFromBytes(bytes, index);
			items.Add(item);
		}

		this.ElementCount = items.Count;
		this.TrySetValue(items);
		// Adds one for the terminator; the example above returns 4 + 1 = 5.
		return (index - origIndex) + 1; // ReadFromBytes returns the number of bytes used		
	}

	} // End of class FrameArrayArgument
//----------
} // End of namespace Norvelio.SGS.WIN
