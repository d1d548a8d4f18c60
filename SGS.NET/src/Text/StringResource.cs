using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Norvelio.SGS.Text
{
    /// <summary>
    /// Represents a string resource archive file (.DT[J/E/I/S]).
    /// </summary>
    /// <example>
    /// The string resource can be loaded from an archive file and used in a <see cref="SaveGameSlot"/> object.
    /// <code>
    /// // Create string resource
    /// StringResource strings = new StringResource(@"C:\Documents and Settings\MyAccount\Application Data\Dino Crisis\SAVE\STRING.DTJ");
    /// // Create SGS object supplying the string resource
    /// SaveGameSlot sgs = new SaveGameSlot(@"C:\Documents and Settings\MyAccount\Application Data\Dino Crisis\SAVE\SLOT1.SGS", strings);
    /// </code>
    /// <seealso cref="SaveGameSlot"/>
    /// </example>
    public sealed class StringResource
    {
        // Members
        // ----------------------------------------------------------------

        Language _language = Language.Japanese;
        /// <summary>
        /// The strings are kept in archive order. A string's position is its index in the pointer
        /// table.
        /// </summary>
        Collection<string> _strings = new Collection<string>();
        Object _lockingObject = new Object();

        // Construction / destruction
        // ----------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of <see cref="StringResource"/> object using a given 
        /// archive file.
        /// </summary>
        /// <param name="path">Path of the archive file.</param>
        /// <remarks>
        /// The string language is detected automatically based on file extension and contents.
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">The file does not exist or has an invalid file format.</exception>
        /// 
        public StringResource(string path)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            if (!File.Exists(path)) { throw new ArgumentException("File not found.", "path"); }

            FileInfo fi = new FileInfo(path);
            byte[] bytes = File.ReadAllBytes(path);
            MemoryStream ms = new MemoryStream(bytes);
            // The extension is upper-cased because ReadStream compares extensions ordinally. The
            // other constructors pass an empty extension, so detection depends only on content.
            ReadStream(ms, false, Language.Japanese, fi.Extension.ToUpperInvariant());
            ms.Close();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StringResource"/> object using a given 
        /// archive file.
        /// </summary>
        /// <param name="path">Path of the archive file.</param>
        /// <param name="language">Language of the strings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">The file does not exist or has an invalid file format.</exception>
        ///
        public StringResource(string path, Language language)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            if (!File.Exists(path)) { throw new ArgumentException("File not found.", "path"); }

            byte[] bytes = File.ReadAllBytes(path);
            MemoryStream ms = new MemoryStream(bytes);
            ReadStream(ms, true, language, string.Empty);
            ms.Close();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StringResource"/> object using a given 
        /// byte array.
        /// </summary>
        /// <param name="bytes">The source byte array.</param>
        /// <remarks>
        /// The string language is detected automatically based on content.
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="bytes"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">Invalid file format.</exception>
        ///
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public StringResource(byte[] bytes)
        {
            if (bytes == null) { throw new ArgumentNullException("bytes"); }
            MemoryStream ms = new MemoryStream(bytes);
            ReadStream(ms, false, Language.Japanese, string.Empty);
            ms.Close();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StringResource"/> object using a given 
        /// byte array.
        /// </summary>
        /// <param name="bytes">The source byte array.</param>
        /// <param name="language">Language of the strings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="bytes"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">Invalid file format.</exception>
        ///
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public StringResource(byte[] bytes, Language language)
        {
            if (bytes == null) { throw new ArgumentNullException("bytes"); }
            MemoryStream ms = new MemoryStream(bytes);
            ReadStream(ms, true, language, string.Empty);
            ms.Close();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StringResource"/> object using a given 
        /// stream object.
        /// </summary>
        /// <param name="stream">The source stream object.</param>
        /// <remarks>
        /// The string language is detected automatically based on content.
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">Invalid file format.</exception>
        ///
        public StringResource(Stream stream)
        {
            if (stream == null) { throw new ArgumentNullException("stream"); }
            if (!stream.CanRead) { throw new ArgumentException("Can not read from stream.", "stream"); }
            ReadStream(stream, false, Language.Japanese, string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StringResource"/> object using a given 
        /// stream object.
        /// </summary>
        /// <param name="stream">The source stream object.</param>
        /// <param name="language">Language of the strings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">Invalid file format.</exception>
        ///
        public StringResource(Stream stream, Language language)
        {
            if (stream == null) { throw new ArgumentNullException("stream"); }
            if (!stream.CanRead) { throw new ArgumentException("Can not read from stream.", "stream"); }
            ReadStream(stream, true, language, string.Empty);
        }

        // Properties
        // ----------------------------------------------------------------

        /// <summary>
        /// Localization language of the strings.
        /// </summary>
        ///
        public Language Language
        {
            get { return _language; }
            set { lock (_lockingObject) { _language = value; } }
        }

        /// <summary>
        /// List of strings in the archive file.
        /// </summary>
        ///
        public Collection<string> Strings
        {
            // The lock covers only fetching the reference. Changes made through the returned
            // collection happen outside it.
            get { lock (_lockingObject) { return _strings; } }
        }

        // Public methods
        // ----------------------------------------------------------------

        /// <summary>
        /// Gets a byte array representing the string resource file.
        /// </summary>
        /// <returns>File contents as a byte array.</returns>
        /// <exception cref="InvalidOperationException">One of the strings can not be encoded with the target character set.</exception>
        /// 
        public byte[] GetBytes()
        {
            lock(_lockingObject)
            {
                List<byte> bytes = new List<byte>();

                // Write font name
                if (_language == Language.Japanese)
                {
                    // This exact spelling is written out. ReadStream accepts it along with "MS
                    // Gothic" and "Arial".
                    bytes.AddRange(StringHelper.GetEncodedBytes("MS Goshic", false, StringEncodingType.Ansi));
                }
                else
                {
                    bytes.AddRange(StringHelper.GetEncodedBytes("Arial", false, StringEncodingType.Ansi));
                }
                // The font name field is a fixed 32 bytes, padded with zeros after the terminator.
                while (bytes.Count < 32) { bytes.Add(0x00); }

                // Write language code
                if (_language == Language.Japanese) { bytes.Add(0x80); }
                else if (_language == Language.Spanish) { bytes.Add(0xEE); }
                // The header is 64 bytes in total, and the pointer table starts at offset 64.
                while(bytes.Count < 64) { bytes.Add(0x00); }

                // Write string pointers
                for (int i = 0; i < (_strings.Count + 1) << 2; i++)
                {
                    bytes.Add(0x00);
                }

                // Write strings
                int index = 64;
                foreach (string str in _strings)
                {
                    // Each pointer is the current length, stored little-endian. That is exactly
                    // where the string added next begins.
                    bytes[index++] = (byte)((bytes.Count >> 0) & 0xFF);
                    bytes[index++] = (byte)((bytes.Count >> 8) & 0xFF);
                    bytes[index++] = (byte)((bytes.Count >> 16) & 0xFF);
                    bytes[index++] = (byte)((bytes.Count >> 24) & 0xFF);
                    try
                    {
                        bytes.AddRange(StringHelper.GetEncodedBytes(str, false, _language == Language.Japanese ? StringEncodingType.ShiftJis : StringEncodingType.Ansi));
                    }
                    catch (ArgumentException ex) { throw new InvalidOperationException("String '" + str + "' can not be encoded in the target character set.", ex); }
                }
                return bytes.ToArray();
            }
        }
    
        // Private methods
        // ----------------------------------------------------------------

        void ReadStream(Stream stream, bool useProvidedLanguage, Language providedLanguage, string extension)
        {
            // The first 32-byte block holds the zero-terminated font name. If no zero is found
            // within it, GetEncodedString throws.
            byte[] buffer = new byte[32];
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length) { throw new ArgumentException("Unexpected end of stream.", "stream"); }
            string fontFamily = string.Empty;
            try { StringHelper.GetEncodedString(buffer, 0, out fontFamily, false, StringEncodingType.Ansi); }
            catch(ArgumentException ex) { throw new ArgumentException("Invalid font name.", "stream", ex); }
            if (!fontFamily.Equals("Arial", StringComparison.OrdinalIgnoreCase) &&
                !fontFamily.Equals("MS Goshic", StringComparison.OrdinalIgnoreCase) &&
                !fontFamily.Equals("MS Gothic", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid font name.", "stream");
            }

            // Only the first byte of the second block is used, as the language code. The other 31
            // bytes are skipped.
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length) { throw new ArgumentException("Unexpected end of stream.", "stream"); }
            byte langCode = buffer[0];

            List<int> pointers = new List<int>();
            int[] bytes = new int[4];
            // Pointers are read until an entry of zero. The top bit of the fourth byte is masked
            // so that an offset never becomes negative.
            for (int offset = int.MaxValue; offset > 0; )
            {
                for (int i = 0; i < 4; i++)
                {
                    bytes[i] = stream.ReadByte();
                    if (bytes[i] < 0) { throw new ArgumentException("Unexpected end of stream.", "stream"); }
                }
                // For example, the bytes 50 00 00 00 give the offset 0x50, which is 80.
                offset = bytes[0] + (bytes[1]<<8) + (bytes[2]<<16) + ((bytes[3] & 0x7F)<<24);
                if (offset > 0)
                {
                    pointers.Add(offset);
                }
            }

            // 0x44 is the 64-byte header plus the 4-byte zero entry. Strings must follow the table
            // back to back, in pointer order. With 3 pointers, the first string must be at 80.
            int index = 0x44 + 4*pointers.Count;
            foreach (int offset in pointers)
            {
                if (offset != index) { throw new ArgumentException("Invalid string pointer.", "stream"); }
                List<byte> stringBuffer = new List<byte>();
                int singleByte = stream.ReadByte();
                if (singleByte < 0) { throw new ArgumentException("Unexpected end of stream.", "stream"); }
                // The index counts every byte read, terminator included. Each following pointer
                // must equal the previous one plus the string length plus 1.
                index++;
                while (singleByte != 0)
                {
                    stringBuffer.Add((byte)singleByte);
                    singleByte = stream.ReadByte();
                    if (singleByte < 0) { throw new ArgumentException("Unexpected end of stream.", "stream"); }
                    index++;
                }
                // GetEncodedString needs the terminator that the loop stripped.
                stringBuffer.Add(0x00);

                string str = string.Empty;
                // The encoding is chosen from langCode alone, before the language is decided
                // below. A file with a Japanese font but no 0x80 is therefore still decoded as
                // ANSI.
                try { StringHelper.GetEncodedString(stringBuffer.ToArray(), 0, out str, false, langCode == 0x80 ? StringEncodingType.ShiftJis : StringEncodingType.Ansi); }
                catch(ArgumentException ex) { throw new ArgumentException("Invalid string.", "stream", ex); }
                _strings.Add(str);
            }

            // The language is decided in order of priority: the given language, then the file
            // extension, then the font name, then the language code, and finally the characters in
            // the strings.
            if (useProvidedLanguage)
            {
                _language = providedLanguage;
            }
            else
            {
                if (extension.Equals("JP", StringComparison.Ordinal) ||
                    extension.Equals(".JP", StringComparison.Ordinal))
                {
                    _language = Language.Japanese;
                }
                else if (extension.Equals("US", StringComparison.Ordinal) ||
                    extension.Equals(".US", StringComparison.Ordinal))
                {
                    _language = Language.English;
                }
                else if (extension.Equals("IT", StringComparison.Ordinal) ||
                    extension.Equals(".IT", StringComparison.Ordinal))
                {
                    _language = Language.Italian;
                }
                else if (extension.Equals("DH", StringComparison.Ordinal) ||
                    extension.Equals(".DH", StringComparison.Ordinal))
                {
                    _language = Language.German;
                }
                else if (extension.Equals("SP", StringComparison.Ordinal) ||
                    extension.Equals(".SP", StringComparison.Ordinal))
                {
                    _language = Language.Spanish;
                }
                else
                {
                    if (fontFamily.Equals("MS Goshic", StringComparison.OrdinalIgnoreCase) ||
                        fontFamily.Equals("MS Gothic", StringComparison.OrdinalIgnoreCase))
                    {
                        _language = Language.Japanese;
                    }
                    else if (langCode == 0x80)
                    {
                        _language = Language.Japanese;
                    }
                    else if (langCode == 0xEE)
                    {
                        _language = Language.Spanish;
                    }
                    else
                    {
                        bool hasSpecialChars = false;
                        foreach (string str in _strings)
                        {
                            foreach (char ch in str)
                            {
                                // The first character that matches decides the language and ends
                                // the method. Japanese-range characters win over the Spanish
                                // checks, which win over the German checks.
                                if (ch >= '\u3001' && ch < '\uFF00')
                                {
                                    _language = Language.Japanese;
                                    return;
                                }
                                else if (ch == '\u00A1' || ch == '\u00BF' || ch == '\u00C7' || ch == '\u00D1' ||
                                    ch == '\u00E7' || ch == '\u00F1')
                                {
                                    _language = Language.Spanish;
                                    return;
                                }
                                else if (ch == '\u00C4' || ch == '\u00CB' || ch == '\u00CF' || ch == '\u00D6' || ch == '\u00DC' ||
                                    ch == '\u00DF' || ch == '\u00E4' || ch == '\u00EB' || ch == '\u00EF' ||
                                    ch == '\u00F6' || ch == '\u00FC' || ch == '\u00FF')
                                {
                                    _language = Language.German;
                                    return;
                                }
                                else if (ch >= '\u00A1' && ch <= '\u00FF')
                                {
                                    hasSpecialChars = true;
                                }
                            }
                        }
                        if (hasSpecialChars) { _language = Language.Italian; }
                        else { _language = Language.English; }
                    }
                }
            }
        }
    }
}
