// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    /// <summary>The kind of value an input accepts.</summary>
    public enum ValidationType
    {
        /// <summary>Any text.</summary>
        None = 0,
        Int,
        Integer,
        NonNegativeInteger
    }
}
