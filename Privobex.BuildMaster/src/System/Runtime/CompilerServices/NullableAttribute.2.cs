/*
 * Declares an internal attribute that keeps a byte array, built from one byte or taken from a
 * given array.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
        {
            // One byte becomes a one-element array, so both constructors expose the value through
            // the same field type.
            this.NullableFlags = new[] { b };
        }

        public NullableAttribute(byte[] bytes)
        {
            // The array reference is stored as given, not copied.
            this.NullableFlags = bytes;
        }
    }
}
