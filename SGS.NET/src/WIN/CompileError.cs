using System;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an error or warning found while compiling a WIN program.
	/// </summary>
	public sealed class CompileError : GenericError
	{
		private bool _isError;
		private int _lineNumber;
		private string _line;

		#region ' Construction '

		/// <summary>
		/// When isError is false the entry is a warning, and the program is still built.
		/// </summary>
		internal CompileError(bool isError, int lineNumber, string line, string message)
			: this(isError, lineNumber, line, message, null)
		{
		}

		internal CompileError(bool isError, int lineNumber, string line, string message, Exception innerException)
			: base(message, innerException)
		{
			_isError = isError;
			_lineNumber = lineNumber;
			_line = line;
		}

		#endregion
		#region ' Public Properties '

		/// <summary>
		/// Gets a value indicating whether the compile failed (<see langword="true"/>) or only a warning was given.
		/// </summary>
		public bool IsError
		{
			get { return _isError; }
		}

		public string Line
		{
			get { return _line; }
		}

		/// <summary>
		/// Counts every input line from 1, blank ones included. The size warning uses the total
		/// line count and an empty Line.
		/// </summary>
		public int LineNumber
		{
			get { return _lineNumber; }
		}

		#endregion
	}
}
