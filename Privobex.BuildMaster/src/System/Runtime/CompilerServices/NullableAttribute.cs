/*
 * Defines an internal attribute whose NullableFlags array comes from either one byte or a whole
 * byte array.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[global::System.AttributeUsage( global::System.AttributeTargets.Class |
		global::System.AttributeTargets.Event |
		global::System.AttributeTargets.Field |
		global::System.AttributeTargets.GenericParameter |
		global::System.AttributeTargets.Parameter |
		global::System.AttributeTargets.Property |
		global::System.AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false )]
	sealed internal partial class NullableAttribute : global::System.Attribute
	{
		public NullableAttribute( byte a )
		{
			// Wraps the single byte in a one-element array.
			this.NullableFlags = new byte[] { a };
		}

		public NullableAttribute( byte[] a )
		{
			// Stores the caller's array itself, with no null check and no copy.
			this.NullableFlags = a;
		}
	}


}
