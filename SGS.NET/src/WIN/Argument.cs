using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an argument of an operation in a WIN program.
	/// </summary>
	public abstract class Argument
	{
		private string _name;
		private object _value;

		#region ' Construction '

		/// <summary>
		/// The default value is stored as given, without going through TrySetValue, so a subclass's
		/// checks do not apply to it.
		/// </summary>
		internal Argument(string name, object defaultValue)
		{
			_name = name;
			_value = defaultValue;
		}

		#endregion
		#region ' Public Properties '

		public string Name
		{
			get { return _name; }
		}

		public object Value
		{
			get { return _value; }
		}

		/// <summary>
		/// Gets a string representation of the value of this instance, as it is written in a program listing.
		/// </summary>
		public virtual string ValueString
		{
			// A null value shows as an empty string in a listing.
			get { return (_value == null) ? string.Empty : _value.ToString(); }
		}

		#endregion

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public abstract int GetByteCount();

		public abstract byte[] GetBytes();

		/// <summary>
		/// Populates this instance using a byte array and index.
		/// </summary>
		/// <returns>The number of bytes utilized from the array.</returns>
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
		public abstract int ReadFromBytes(byte[] bytes, int index);

		/// <summary>
		/// Updates this instance with the value represented in the specified string.
		/// </summary>
		public abstract bool TryParse(string value);

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public string GetString()
		{
			return this.ValueString;
		}

		/// <summary>
		/// Updates this instance with the specified value.
		/// </summary>
		/// <returns><see langword="true"/> if the value was accepted; otherwise, <see langword="false"/>.</returns>
		public virtual bool TrySetValue(object value)
		{
			// The base class accepts any value, null included. Subclasses override this method to
			// check the type and limits.
			_value = value;
			return true;
		}

		public override string ToString()
		{
			return this.GetString();
		}
	}
}
