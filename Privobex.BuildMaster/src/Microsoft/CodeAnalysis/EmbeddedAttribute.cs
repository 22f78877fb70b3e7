/*
 * Declares an empty sealed internal attribute type that carries no data.
 */
namespace Microsoft.CodeAnalysis
{
	sealed internal class EmbeddedAttribute :
		global::System.Attribute
	{ }


}
