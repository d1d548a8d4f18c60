/*
 * Carries a message and an optional causing exception as a plain object, not an Exception;
 * ToString gives only the message and leaves out the inner exception.
 */
using System;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an error found while compiling or decompiling a WIN program.
	/// </summary>
	public class GenericError
	{
		private string _message;
		private Exception _innerException;

		#region ' Construction '

		internal GenericError(string message)
			: this(message, null)
		{
		}

		internal GenericError(string message, Exception innerException)
		{
			_message = message;
			_innerException = innerException;
		}

		#endregion
		#region ' Public Properties '

		public Exception InnerException
		{
			get { return _innerException; }
		}

		public string Message
		{
			get { return _message; }
		}

		#endregion

		public override string ToString()
		{
			return _message;
		}
	}
}
