/*
 * An integer argument with a minimum, maximum and format string. Values enter through TrySetValue,
 * either directly or from TryParse, and each accepted int or byte attempt is recorded before the
 * range check. The value strings apply the same format, with a 0x prefix for hexadecimal formats.
 */
using System;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
	/// <summary>
	/// Represents an integer argument with an acceptable range of values.
	/// </summary>
	public abstract class NumericArgument : Argument
	{
		private string _format;
		private int _minValue;
		private int _maxValue;
		private bool _wasTried;
		private int _triedValue;

		#region ' Construction '

		/// <summary>
		/// The initial value is the minimum, boxed as an int.
		/// </summary>
		internal NumericArgument(string name, string format, int minValue, int maxValue)
			: base(name, minValue)
		{
			_format = format;
			_minValue = minValue;
			_maxValue = maxValue;
		}

		#endregion
		#region ' Public Properties '

		public string Format
		{
			get { return _format; }
		}

		public int MaxValue
		{
			get { return _maxValue; }
		}

		public string MaxValueString
		{
			get { return FormatValue(_maxValue); }
		}

		public int MinValue
		{
			get { return _minValue; }
		}

		public string MinValueString
		{
			get { return FormatValue(_minValue); }
		}

		/// <summary>
		/// Gets the last value given to <see cref="TrySetValue"/>, accepted or not.
		/// </summary>
		public int TriedValue
		{
			get { return _triedValue; }
		}

		public string TriedValueString
		{
			get { return FormatValue(_triedValue); }
		}

		public override string ValueString
		{
			get { return FormatValue((int)this.Value); }
		}

		public bool WasTried
		{
			get { return _wasTried; }
		}

		#endregion
		#region ' Overridden Member Implementation '

		public override bool TryParse(string value)
		{
			int parsedValue = StringHelper.ParseNumber(value);
			// ParseNumber returns -1 for anything it cannot read, so no negative value can be
			// parsed here.
			if (parsedValue < 0)
				return false;
			return TrySetValue(parsedValue);
		}

		public override bool TrySetValue(object value)
		{
			if (!(value is int) && !(value is byte))
				return false;

			// The attempt is recorded before the range check, so a rejected value stays visible:
			// with range 0 to 1, TrySetValue(5) returns false, TriedValue is 5 and Value is
			// unchanged.
			_wasTried = true;
			_triedValue = Convert.ToInt32(value, CultureInfo.InvariantCulture);
			if (_triedValue < _minValue || _triedValue > _maxValue)
				return false;
			return base.TrySetValue(_triedValue);
		}

		#endregion

		private string FormatValue(int value)
		{
			string text = value.ToString(_format, CultureInfo.InvariantCulture);
			// Example: format X2 turns 10 into 0x0A.
			if (_format.StartsWith("X", StringComparison.OrdinalIgnoreCase))
			{
				text = "0x" + text;
			}

			return text;
		}
	}
}
