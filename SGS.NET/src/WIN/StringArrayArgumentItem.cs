namespace Norvelio.SGS.WIN {

    using System.Diagnostics.CodeAnalysis;
    using System;

    /// <summary>
    /// Represents a string argument item.
    /// </summary>
    public sealed class StringArrayArgumentItem : ArrayArgumentItem {
        /// <summary>
        /// Constructors, the Value setter and ReadFromBytes all store null or empty input as
        /// string.Empty.
        /// </summary>
        private string _value;
        private bool _allowEscapes;
        /// <summary>
        /// Selects ShiftJis instead of Ascii whenever bytes are counted, written or read. Set only
        /// by a constructor.
        /// </summary>
        private bool _allowShiftJIS;

        /// <summary>
        /// Initializes a new instance of a StringArrayArgumentItem object.
        /// </summary>
        public StringArrayArgumentItem() {
            _value = string.Empty;
            // The parameterless constructor allows both escapes and ShiftJIS, like the value-only
            // constructor.
            _allowEscapes = true;
            _allowShiftJIS = true;
        }

        /// <summary>
        /// Initializes a new instance of a StringArrayArgumentItem object.
        /// </summary>
        /// <param name="value">The string value.</param>
        public StringArrayArgumentItem(string value) {
            if (string.IsNullOrEmpty(value)) {
                _value = string.Empty;
            } else {
                _value = value;
            }
            _allowEscapes = true;
            _allowShiftJIS = true;
        }

        /// <summary>
        /// Initializes a new instance of a StringArrayArgumentItem object.
        /// </summary>
        /// <param name="allowEscapes">A boolean value indicating whether escapes are allowed.</param>
        /// <param name="allowShiftJIS">A boolean value indicating whether the ShiftJIS
        ///   character set is allowed.</param>
        [SuppressMessage("Microsoft.Naming",
            "CA1709:IdentifiersShouldBeCasedCorrectly")]
        public StringArrayArgumentItem(bool allowEscapes, bool allowShiftJIS) {
            _value = string.Empty;
            _allowEscapes = allowEscapes;
            _allowShiftJIS = allowShiftJIS;
        }

        /// <summary>
        /// Initializes a new instance of a StringArrayArgumentItem object.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <param name="allowEscapes">A boolean value indicating whether escapes are allowed.</param>
        /// <param name="allowShiftJIS">A boolean value indicating whether the ShiftJIS
        ///   character set is allowed.</param>
        [SuppressMessage("Microsoft.Naming",
            "CA1709:IdentifiersShouldBeCasedCorrectly")]
        public StringArrayArgumentItem(string value, bool allowEscapes, bool allowShiftJIS) {
            if (string.IsNullOrEmpty(value)) {
                _value = string.Empty;
            } else {
                _value = value;
            }
            _allowEscapes = allowEscapes;
            _allowShiftJIS = allowShiftJIS;
        }

        /// <summary>
        /// Gets a boolean value indicating whether escapes are allowed.
        /// </summary>
        public bool AllowEscapes {
            get { return _allowEscapes; }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the ShiftJIS character set is allowed.
        /// </summary>
        [SuppressMessage("Microsoft.Naming",
            "CA1709:IdentifiersShouldBeCasedCorrectly")]
        public bool AllowShiftJIS {
            get { return _allowShiftJIS; }
        }

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public string Value {
            get { return _value; }
            set {
                if (string.IsNullOrEmpty(value)) {
                    _value = string.Empty;
                } else {
                    _value = value;
                }
            }
        }

        /// <summary>
        /// Gets a string representation of the value of this instance.
        /// </summary>
        public override string ValueString {
            get {
                if (string.IsNullOrEmpty(_value)) {
                    // An empty value still renders as a pair of double quotes, so ValueString is
                    // always quoted.
                    return @"""""";
                } else {
                    // For example, abc renders as "abc". Embedded quotes are not altered.
                    return '\"' + _value + '\"'; // "Value"
                }
            }
        }

        /// <summary>
        /// Gets the number of bytes that this instance represents.
        /// </summary>
        public override int GetByteCount() {
            try {
                // The helper's ArgumentException is rethrown as InvalidOperationException because
                // the failing input is this instance's stored value, not a caller argument.
                return StringHelper.GetEncodedByteCount(this.Value, _allowEscapes, _allowShiftJIS ? StringEncodingType.ShiftJis : StringEncodingType.Ascii);
            } catch (ArgumentException ex) {
                throw new InvalidOperationException("String '" + this.Value
                    + "' can not be encoded in the target character set.", ex);
            }
        }

        /// <summary>
        /// Gets the byte array representation of this instance.
        /// </summary>
        /// <returns>A copy of the byte array representation of this instance.</returns>
        public override byte[] GetBytes() {
            try {
                // Uses the same escape and encoding choice as GetByteCount, so the count matches
                // the array length.
                return StringHelper.GetEncodedBytes(this.Value, _allowEscapes, _allowShiftJIS ? StringEncodingType.ShiftJis : StringEncodingType.Ascii);
            } catch (ArgumentException ex) {
                throw new InvalidOperationException("String '" + this.Value
                    + "' can not be encoded in the target character set.", ex);
            }
        }

        /// <summary>
        /// Populates this instance using a byte array and index.
        /// </summary>
        /// <param name="bytes">The byte array.</param>
        /// <param name="index">The index within the array.</param>
        /// <returns>The number of bytes utilized from the array.</returns>
        public override int ReadFromBytes(byte[] bytes, int index) {
            if (index < 0) throw new ArgumentOutOfRangeException("index", "Array index is less than zero.");
            // At least one byte must remain at index. An index equal to the length is rejected
            // here, before decoding.
            if (index >= bytes.Length) throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes");

            string value;
            // Must decode with the same escape and encoding settings used to write, or the value
            // will not read back.
            int bytesUsed = StringHelper.GetEncodedString(bytes, index, out value, _allowEscapes, _allowShiftJIS ? StringEncodingType.ShiftJis : StringEncodingType.Ascii);
            // Zero bytes consumed counts as an empty value. The 0 is still returned to the caller.
            if (bytesUsed == 0 || string.IsNullOrEmpty(value)) {
                value = string.Empty;
            }
            _value = value;
            return bytesUsed;
        }

        /// <summary>
        /// Updates this instance with the value represented in the specified string.
        /// </summary>
        /// <param name="value">A string that contains a value to set on this instance.</param>
        /// <returns>
        /// <see langword="true"/> if <paramref name="value"/> was converted successfully;
        ///   otherwise, <see langword="false"/>.
        /// </returns>
        public override bool TryParse(string value) {
            if (string.IsNullOrEmpty(value)) {
                // Null or empty input clears the value and reports success.
                return this.TrySetValue(string.Empty);
            } else {
                // Trims first, then turns real newlines and tabs into the two-character escapes.
                // For example, a<newline>b becomes a\nb.
                string result = value.Trim().Replace("\n", "\\n").Replace("\t", "\\t");
                // Only one enclosing pair of quotes is removed, and only after trimming. A lone
                // quote has length 1 and is kept.
                if (result.Length >= 2
                    && result.StartsWith("\"", StringComparison.Ordinal)
                    && result.EndsWith("\"", StringComparison.Ordinal)) {
                    result = result.Substring(1, result.Length - 2);
                }
                return this.TrySetValue(result);
            }
        }

        /// <summary>
        /// Updates this instance with the value represented in the specified object.
        /// </summary>
        /// <param name="value">A object that contains a value to set on this instance.</param>
        /// <returns>
        /// <see langword="true"/> if <paramref name="value"/> was converted successfully;
        ///   otherwise, <see langword="false"/>.
        /// </returns>
        public override bool TrySetValue(object value) {
            // Unlike the Value setter, null is rejected here rather than stored as empty.
            if (value == null) return false;
            // No encoding check happens here. A value the target character set cannot hold fails
            // later, in GetByteCount or GetBytes.
            _value = value.ToString();
            return true;
        }
    }
}
