using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;

namespace Norvelio.SGS.WIN
{
    /// <summary>
    /// Represents individual part of palette array arguments used in the string editor.
    /// </summary>
    /// 
    /// <remarks>
    /// The class represents a value in a palette array with single index.
    /// Together the values constitute a palette array. A maximum of 256 (0x0000-0x00FF)
    /// values are allowed.
    /// </remarks>
    /// 
    public sealed class PaletteArrayArgumentItem : ArrayArgumentItem
    {
        // Members
        // ----------------------------------------------------------------

        private byte _index;
        /// <summary>
        /// Each component is kept as its own byte. Value and Color are built from these bytes when
        /// read.
        /// </summary>
        private byte _red;
        private byte _green;
        private byte _blue;

        // Construction / destruction
        // ----------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteArrayArgumentItem"/> class.
        /// </summary>
        public PaletteArrayArgumentItem() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteArrayArgumentItem"/> class.
        /// </summary>
        /// <param name="index">Index of the array item.</param>
        /// <param name="red">Red color component for the array item.</param>
        /// <param name="green">Green color component for the array item.</param>
        /// <param name="blue">Blue color component for the array item.</param>
        ///
        public PaletteArrayArgumentItem(byte index, byte red, byte green, byte blue)
        {
            _index = index;
            _red = red;
            _green = green;
            _blue = blue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteArrayArgumentItem"/> class.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <param name="value">Array argument item value.</param>
        /// 
        /// <remarks>
        /// The integer value is expected to be in the same unsigned color component
        /// order as provided by the <see cref="PaletteArrayArgumentItem.Value"/>
        /// property. The maximum allowed value for the bytes is 0x00FFFFFF.
        /// </remarks>
        /// 
        public PaletteArrayArgumentItem(byte index, int value)
        {
            _index = index;
            // Bits above 23 are dropped, so 0x7F332211 gives red 0x11, green 0x22 and blue 0x33.
            _red = (byte)((value >> 0) & 0xFF);
            _green = (byte)((value >> 8) & 0xFF);
            _blue = (byte)((value >> 16) & 0xFF);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaletteArrayArgumentItem"/> class.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <param name="value">Array argument item value.</param>
        ///
        public PaletteArrayArgumentItem(byte index, Color value)
        {
            _index = index;
            // Alpha is not stored.
            _red = value.R;
            _green = value.G;
            _blue = value.B;
        }

        // Properties
        // ----------------------------------------------------------------

        /// <summary>
        /// Blue component of the palette array item value.
        /// </summary>
        ///
        public byte Blue
        {
            get { return _blue; }
            set { _blue = value; }
        }

        /// <summary>
        /// Current palette array item value.
        /// </summary>
        /// 
        public Color Color
        {
            // Always opaque, since FromArgb with three components sets alpha to 255.
            get { return Color.FromArgb(_red, _green, _blue); }
            set
            {
                _red = value.R;
                _green = value.G;
                _blue = value.B;
            }
        }

        /// <summary>
        /// Green component of the palette array item value.
        /// </summary>
        ///
        public byte Green
        {
            get { return _green; }
            set { _green = value; }
        }

        /// <summary>
        /// Gets or sets the index of the palette array item.
        /// </summary>
        /// 
        public byte Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Red component of the palette array item value.
        /// </summary>
        ///
        public byte Red
        {
            get { return _red; }
            set { _red = value; }
        }

        /// <summary>
        /// Current palette array item value.
        /// </summary>
        /// 
        public int Value
        {
            // Red is the low byte: red 0x11, green 0x22 and blue 0x33 give 0x332211. The result is
            // never negative and at most 0x00FFFFFF.
            get { return _red + (_green << 8) + (_blue << 16); }
            set
            {
                // As in the int constructor, bits above 23 are ignored.
                _red = (byte)((value >> 0) & 0xFF);
                _green = (byte)((value >> 8) & 0xFF);
                _blue = (byte)((value >> 16) & 0xFF);
            }
        }

        /// <summary>
        /// Gets a string representation of the palette array item value.
        /// </summary>
        /// 
        public override string ValueString
        {
            get
            {
                // The text order is index, red, green, blue, e.g. "5:0x11:0x22:0x33", which
                // TrySetValue reads back. The byte order differs.
                return _index.ToString("##0", CultureInfo.InvariantCulture) + ":0x" +
                    _red.ToString("X2", CultureInfo.InvariantCulture) + ":0x" +
                    _green.ToString("X2", CultureInfo.InvariantCulture) + ":0x" +
                    _blue.ToString("X2", CultureInfo.InvariantCulture);
            }
        }

        // Public methods
        // ----------------------------------------------------------------

        /// <summary>
        /// Calculates the number of bytes required to serialize the array item value.
        /// </summary>
        /// <returns>Number of bytes required to serialize the value.</returns>
        /// 
        public override int GetByteCount()
        {
            return 4;
        }

        /// <summary>
        /// Serializes the array item value to an array of bytes.
        /// </summary>
        /// <returns>Array of bytes representing the value.</returns>
        /// 
        public override byte[] GetBytes()
        {
            // The byte order is index, blue, green, red, the reverse of the colour order in the
            // text. The entry above is written as 05 33 22 11, and ReadFromBytes must use the same
            // order.
            return new byte[] { _index, _blue, _green, _red };
        }

        /// <summary>
        /// Reads the array item from an array of bytes.
        /// </summary>
        /// <param name="bytes">An array of bytes to read the value from.</param>
        /// <param name="index">The index at which to start reading the bytes.</param>
        /// <returns>Number of bytes read from the array.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero.</exception>
        /// <exception cref="ArgumentException">Insufficient number of bytes remaining for argument value.</exception>
        /// 
        public override int ReadFromBytes(byte[] bytes, int index)
        {
            if (index < 0) { throw new ArgumentOutOfRangeException("index", "Array index is less than zero."); }
            // Four bytes must remain. With 8 bytes, index 5 is rejected.
            if (index >= bytes.Length - 3) { throw new ArgumentException("Insufficient number of bytes remaining for argument value.", "bytes"); }
            _index = bytes[index];
            _blue = bytes[index+1];
            _green = bytes[index+2];
            _red = bytes[index+3];
            return 4;
        }

        /// <summary>
        ///  Tries to parse palette array item value from a string.
        /// </summary>
        /// <param name="value">A string value to parse.</param>
        /// <returns>
        /// <b>true</b> if the <paramref name="value"/> could be parsed; 
        /// otherwise, <b>false</b>.
        /// </returns>
        /// 
        public override bool TryParse(string value)
        {
            return TrySetValue(value);
        }

        /// <summary>
        /// Tries to set palette array item value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <returns>
        /// <b>true</b> if the value was successfully assigned; 
        /// otherwise, <b>false</b>.
        /// </returns>
        /// 
        public override bool TrySetValue(object value)
        {
            string s = value as string;
            if (s != null)
            {
                // Colons and commas become separators, alongside spaces, ideographic spaces and
                // tabs. Exactly four fields are required.
                string[] parts = s.Replace(':', ' ').Replace(',', ' ').Trim().Split(new char[] { ' ', '\u3000', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 4) { return false; }

                int i = StringHelper.ParseNumber(parts[0]);
                if (i < 0 || i > 255) { return false; }

                int r = StringHelper.ParseNumber(parts[1]);
                if (r < 0 || r > 255) { return false; }

                int g = StringHelper.ParseNumber(parts[2]);
                if (g < 0 || g > 255) { return false; }

                int b = StringHelper.ParseNumber(parts[3]);
                if (b < 0 || b > 255) { return false; }

                // All four fields are range-checked before any is written, so a failed parse
                // leaves the item unchanged.
                _index = (byte)i;
                _red = (byte)r;
                _green = (byte)g;
                _blue = (byte)b;
                return true;
            }
            return false;
        }
    }
}
