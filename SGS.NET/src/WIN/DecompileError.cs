/*
 * Error type that carries an integer byte index alongside the message and the optional inner
 * exception.
 */
using System;

namespace Norvelio.SGS.WIN
{
//----------
	public sealed class DecompileError : GenericError
	{
		private int _byteIndex = 0;

	internal DecompileError(int byteIndex, string message) : base(message)
	{
		_byteIndex = byteIndex;
	}

	internal DecompileError(int byteIndex, string message, Exception innerException) :
	base(message, innerException)
	{
		_byteIndex = byteIndex;
	}

	public int ByteIndex { get { return _byteIndex; } }

	} // End of class DecompileError
//----------
} // End of namespace Norvelio.SGS.WIN
