/*
 * Declares an internal, sealed marker attribute with only an empty constructor.
 */
namespace System.Runtime.CompilerServices {
    using System;

    internal sealed class IsReadOnlyAttribute : Attribute {
        public IsReadOnlyAttribute() { }
    }
}
