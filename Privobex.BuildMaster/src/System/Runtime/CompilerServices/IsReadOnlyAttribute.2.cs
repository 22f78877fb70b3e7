/*
 * Declares an empty internal sealed attribute class in the System.Runtime.CompilerServices
 * namespace.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute
    {

    }
}
