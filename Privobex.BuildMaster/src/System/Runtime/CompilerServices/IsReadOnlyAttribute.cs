/*
 * Declares an empty sealed internal attribute type that holds no data.
 */
using System;

namespace System.Runtime.CompilerServices
{
	sealed internal class IsReadOnlyAttribute :
		global::System.Attribute
	{ }


}
