/*
 * One-byte numeric argument whose encoded form is the low byte of its value.
 */
using System;

namespace Norvelio.SGS.WIN
{
//----------
	public sealed class ByteArgument : NumericArgument
	{

	internal ByteArgument(string name, string format, int minValue, int maxValue) :
	base(name, format, minValue, maxValue) {}

	public override int GetByteCount() { return 1; }

	public override byte[] GetBytes()
	{
		byte[] ret = new byte[1];
		ret[0] = (byte)(int)this.Value;
		return ret;
	}

	public override int ReadFromBytes(byte[] bytes, int index)
	{
		if(index < 0)
			throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");

		if(index >= bytes.Length)
			throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

		// The byte is handed to TrySetValue, and a value it rejects becomes an
		// ArgumentOutOfRangeException.
		if(this.TrySetValue(bytes[index]) == false)
			throw new ArgumentOutOfRangeException("bytes", "Argument value outside of acceptable range.");

		return 1; // ReadFromBytes returns the number of bytes used
	}
	} // End of class ByteArgument
//----------
} // End of namespace Norvelio.SGS.WIN
