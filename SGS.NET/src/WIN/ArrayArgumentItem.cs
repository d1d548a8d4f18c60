namespace Norvelio.SGS.WIN {
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents an item in an array argument list.
    /// </summary>
    public abstract class ArrayArgumentItem {
        /// <summary>
        /// Gets a string representation of the value of this instance.
        /// </summary>
        public abstract string ValueString { get; }

        /// <summary>
        /// Gets the byte array representation of this instance.
        /// </summary>
        /// <returns>A copy of the byte array representation of this instance.</returns>
        public abstract byte[] GetBytes();

        /// <summary>
        /// Populates this instance using a byte array and index.
        /// </summary>
        /// <param name="bytes">The byte array.</param>
        /// <param name="index">The index within the array.</param>
        /// <returns>The number of bytes utilized from the array.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters")]
        public abstract int ReadFromBytes(byte[] bytes, int index);

        /// <summary>
        /// Updates this instance with the value represented in the specified object.
        /// </summary>
        /// <param name="value">A object that contains a value to set on this instance.</param>
        /// <returns>
        /// <see langword="true"/> if <paramref name="value"/> was converted successfully;
        ///   otherwise, <see langword="false"/>.
        /// </returns>
        public abstract bool TrySetValue(object value);

        /// <summary>
        /// Initializes a new instance of an ArrayArgumentItem object.
        /// </summary>
        protected ArrayArgumentItem() {
        }

        /// <summary>
        /// Gets the number of bytes that this instance represents.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public virtual int GetByteCount() {
            // This builds the whole byte array only to measure it, so derived types with a known
            // fixed size can override this to skip the allocation.
            byte[] bytes = this.GetBytes();
            // A null result from GetBytes counts as zero bytes rather than throwing, so items with
            // no byte form report a length of 0.
            if (bytes == null) {
                return 0;
            }
            return bytes.Length;
        }

        /// <summary>
        /// Returns a string representation of the value of this instance.
        /// </summary>
        /// <returns>A string representation of the value of this instance.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public string GetString() {
            return this.ValueString;
        }

        /// <summary>
        /// Updates this instance with the value represented in the specified string.
        /// </summary>
        /// <param name="value">A string that contains a value to set on this instance.</param>
        /// <returns>
        /// <see langword="true"/> if <paramref name="value"/> was converted successfully;
        ///   otherwise, <see langword="false"/>.
        /// </returns>
        public virtual bool TryParse(string value) {
            // The string is passed on as a plain object, so whatever conversion a derived
            // TrySetValue accepts also decides string parsing unless this method is overridden.
            return this.TrySetValue(value);
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>A string that represents the value of this instance.</returns>
        public override string ToString() {
            // ToString, GetString and ValueString all yield the same text, so overriding
            // ValueString alone changes all three.
            return this.GetString();
        }
    }
}
