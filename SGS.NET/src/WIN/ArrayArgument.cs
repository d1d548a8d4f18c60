using System;
using System.Collections.Generic;
using System.Text;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an argument that holds an array of items, whose count may be given by another argument.
	/// </summary>
	public abstract class ArrayArgument : Argument
	{
		private int _elementCountArgumentIndex;
		private int _elementCount;

		#region ' Construction '

		internal ArrayArgument(string name, object defaultValue, int elementCountArgumentIndex)
			: base(name, defaultValue)
		{
			// A value of -1 means no other argument of the operation supplies the count.
			_elementCountArgumentIndex = elementCountArgumentIndex;
		}

		#endregion
		#region ' Public Properties '

		/// <summary>
		/// Gets or sets the number of items that the array holds or is to read.
		/// </summary>
		public int ElementCount
		{
			get { return _elementCount; }
			// Setting this does not change the items. It only sets how many items ReadFromBytes
			// reads, so it must be set before reading.
			set { _elementCount = value; }
		}

		/// <summary>
		/// Gets the index of the operation's argument that gives the element count, or -1 if there is none.
		/// </summary>
		public int ElementCountArgumentIndex
		{
			get { return _elementCountArgumentIndex; }
		}

		#endregion
	}

	/// <summary>
	/// Represents an argument that holds an array of items of the specified type.
	/// </summary>
	public abstract class ArrayArgument<T> : ArrayArgument where T : ArrayArgumentItem, new()
	{
		private int _maxElementCount;

		#region ' Construction '

		internal ArrayArgument(string name, int elementCountArgumentIndex, int maxElementCount)
			: base(name, new List<T>(), elementCountArgumentIndex)
		{
			_maxElementCount = maxElementCount;
		}

		#endregion
		#region ' Overridden Member Implementation '

		public override string ValueString
		{
			get
			{
				StringBuilder sb = new StringBuilder("(");
				foreach (T item in (List<T>)this.Value)
				{
					// A length above 1 means an item has already been written after "(", so commas
					// go only between items. An empty list gives "()".
					if (sb.Length > 1)
						sb.Append(',');
					sb.Append(item.ValueString);
				}
				return sb.Append(')').ToString();
			}
		}

		public override int GetByteCount()
		{
			int byteCount = 0;
			foreach (T item in (List<T>)this.Value)
			{
				byteCount += item.GetByteCount();
			}
			return byteCount;
		}

		public override byte[] GetBytes()
		{
			List<byte> bytes = new List<byte>();
			foreach (T item in (List<T>)this.Value)
			{
				bytes.AddRange(item.GetBytes());
			}
			return bytes.ToArray();
		}

		public override int ReadFromBytes(byte[] bytes, int index)
		{
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");

			int origIndex = index;
			// Exactly ElementCount items are read, and each item reports how many bytes it used.
			List<T> items = new List<T>(this.ElementCount);
			for (int i = 0; i < this.ElementCount; i++)
			{
				T item = new T();
				index += item.ReadFromBytes(bytes, index);
				items.Add(item);
			}

			TrySetValue(items);
			return index - origIndex;
		}

		public override bool TryParse(string value)
		{
			if (String.IsNullOrEmpty(value))
				return false;

			string text = value.Trim();
			// The brackets must be a matching pair, compared by their position in the two strings.
			// "(1,2)" and "[1,2]" pass, but "(1,2]" is rejected.
			if (text.Length < 2 || "([{".IndexOf(text[0]) < 0 || ")]}".IndexOf(text[text.Length - 1]) != "([{".IndexOf(text[0]))
				return false;

			text = text.Substring(1, text.Length - 2).Trim();
			List<T> items = new List<T>();
			// Empty brackets give an empty list. Items are split on every comma, so an item's own
			// text cannot contain a comma.
			if (text.Length > 0)
			{
				foreach (string itemText in text.Split(','))
				{
					T item = new T();
					// One item that fails to parse rejects the whole text and leaves the current
					// value unchanged.
					if (!item.TryParse(itemText.Trim()))
						return false;
					items.Add(item);
				}
			}

			return TrySetValue(items);
		}

		public override bool TrySetValue(object value)
		{
			List<T> items = value as List<T>;
			// The value must be a List<T> with at most _maxElementCount items. ElementCount is
			// updated first so that it always matches the stored list.
			if (items == null || items.Count > _maxElementCount)
				return false;

			this.ElementCount = items.Count;
			return base.TrySetValue(items);
		}

		#endregion
	}
}
