/*
 * Holds a key's bits in a BitArray that derived types read by bit index. One constructor builds
 * the array from bytes. The other shares an existing instance's array by reference, so wrappers
 * such as Entry read the same bits as the key they came from. ToByteArray packs the bits back into
 * bytes.
 */
using System;
using System.Collections;

namespace Privobex.BuildMaster.Licensing
{
    /// <summary>
    /// Describes binary data.
    /// </summary>
    public abstract class RawData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RawData" /> class.
        /// </summary>
        /// <param name="data">The data to duplicate.</param>
        public RawData(RawData data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Only the reference is copied, so both instances see the same BitArray.
            this.Data = data.Data;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RawData" /> class.
        /// </summary>
        /// <param name="data">The data to duplicate.</param>
        public RawData(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Each byte contributes 8 bits, lowest bit first, so a 16-byte array gives a BitLength
            // of 128.
            this.Data = new BitArray(data);
        }

        /// <summary>
        /// Gets the data associated with this <see cref="RawData" />.
        /// </summary>
        protected BitArray Data { get; private set; }
        /// <summary>
        /// Gets the length of the data collection in bits.
        /// </summary>
        public int BitLength
        {
            get { return this.Data.Length; }
        }

        /// <summary>
        /// Returns this instance as an array of byte values.
        /// </summary>
        public virtual byte[] ToByteArray()
        {
            // The length is rounded up to whole bytes. For example, 128 bits give 16 bytes, and 10
            // bits give 2 bytes with the unused high bits left zero.
            var results = new byte[(this.Data.Length + 7) / 8];
            this.Data.CopyTo(results, 0);
            return results;
        }
    }
}
