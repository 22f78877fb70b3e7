/*
 * Adds bit-range reading on top of the BitArray held by RawData. GetBits copies a run of bits from
 * any bit index into a new BitArray, then packs it into bytes with the lowest bit first in each
 * byte. Callers such as Entry use this to turn a field of a key into a number.
 */
using System;
using System.Collections;

namespace Privobex.BuildMaster.Licensing
{
    /// <summary>
    /// Describes binary data that can be read as ranges of bits.
    /// </summary>
    public abstract class BitReadableData : RawData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitReadableData" /> class.
        /// </summary>
        /// <param name="data">The data to duplicate.</param>
        public BitReadableData(RawData data)
            : base(data)
        {
        }

        /// <summary>
        /// Returns a range of bits packed into an array of bytes.
        /// </summary>
        /// <param name="startIndex">The index of the first bit.</param>
        /// <param name="length">The number of bits to read.</param>
        protected virtual byte[] GetBits(int startIndex, int length)
        {
            if (startIndex < 0 || startIndex >= this.Data.Length)
                throw new ArgumentOutOfRangeException("startIndex");
            if (length <= 0 || length > this.Data.Length * 8)
                throw new ArgumentOutOfRangeException("length");

            // For example, startIndex 3 and length 10 copy bits 3 through 12 into positions 0
            // through 9. The result then has (10+7)/8 = 2 bytes, and the top six bits of the
            // second byte are zero.
            var bits = new BitArray(length);
            for (int i = 0; i < length; i++)
                bits[i] = this.Data[i + startIndex];

            var results = new byte[(length + 7) / 8];
            bits.CopyTo(results, 0);
            return results;
        }
    }
}
