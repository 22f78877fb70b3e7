/*
 * Wraps a field of up to 32 bits inside a key and exposes it as an int. The constructor checks
 * that the field fits, then reads the first five bits of the key as an offset that shifts every
 * later read. GetIntValue reads Length bits starting at StartIndex+Offset, pads them to four bytes
 * and decodes them with BitConverter. The implicit int operator, ToString and each IConvertible
 * method go through that one value.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 1591

namespace Privobex.BuildMaster.Licensing
{
    public class Entry : BitReadableData, IConvertible
    {
        public Entry(LicenseKeyBase key, int startIndex, int length)
            : base(key)
        {
            // The limit is 32 because the value is decoded into a single 4-byte Int32.
            if (length < 1 || length > 32)
                throw new ArgumentOutOfRangeException("length");
            // These bounds are checked without Offset. Offset is added only when the bits are
            // actually read.
            if (startIndex < 0 || startIndex + length > this.Data.Length)
                throw new ArgumentOutOfRangeException("startIndex");

            this.StartIndex = startIndex;
            this.Length = length;

            // Five bits give an offset from 0 to 31. For example, if the first five bits are
            // 1,0,1,0,0, the packed byte is 5, so a field declared at bit 40 is read from bit 45.
            this.Offset = Convert.ToInt32(this.GetBits(0, 5)[0]);
        }

        protected byte[] GetBits()
        {
            return this.GetBits(this.StartIndex + this.Offset, this.Length);
        }


        protected int StartIndex { get; private set; }
        protected int Length { get; private set; }
        protected int Offset { get; private set; }

        /// <summary>
        /// For example, a 12-bit field packs into 2 bytes that fill the low two of the four bytes.
        /// On little-endian platforms the field's first bit becomes the integer's lowest bit. A
        /// field shorter than 32 bits always yields a non-negative value, while a full 32-bit field
        /// can be negative when its last bit is set.
        /// </summary>
        private int GetIntValue()
        {
            var results = new byte[4];
            this.GetBits().CopyTo(results, 0);
            return BitConverter.ToInt32(results, 0);
        }
        /// <summary>
        /// Every conversion re-reads the bits from the shared data; nothing is cached in the entry.
        /// </summary>
        public static implicit operator int(Entry typ)
        {
            return typ.GetIntValue();
        }

        public override string ToString()
        {
            return this.GetIntValue().ToString();
        }

        /// <summary>
        /// Reporting Int32 makes Convert and formatting treat the entry as its integer value.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Int32;
        }
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            return Convert.ToBoolean(this.GetIntValue(), provider);
        }
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(this.GetIntValue(), provider);
        }
        char IConvertible.ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(this.GetIntValue(), provider);
        }
        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            return Convert.ToDateTime(this.GetIntValue(), provider);
        }
        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(this.GetIntValue(), provider);
        }
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(this.GetIntValue(), provider);
        }
        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(this.GetIntValue(), provider);
        }
        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(this.GetIntValue(), provider);
        }
        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(this.GetIntValue(), provider);
        }
        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(this.GetIntValue(), provider);
        }
        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(this.GetIntValue(), provider);
        }
        string IConvertible.ToString(IFormatProvider provider)
        {
            return Convert.ToString(this.GetIntValue(), provider);
        }
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(this, conversionType, provider);
        }
        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(this.GetIntValue(), provider);
        }
        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(this.GetIntValue(), provider);
        }
        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(this.GetIntValue(), provider);
        }
    }
}
