/*
 * Defines a module-level attribute, allowed once per module, that records one integer as its
 * Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[global::System.AttributeUsage( global::System.AttributeTargets.Module, AllowMultiple = false, Inherited = false )]
	sealed internal partial class RefSafetyRulesAttribute : global::System.Attribute
	{
		public RefSafetyRulesAttribute( int a )
		{
			// Stored as given, without a range check.
			this.Version = a;
		}
	}


}
