// Replacement for the maker's core library: only the members this product calls.
namespace PrivobexLib;

/// <summary>Keeps the top-level PrivobexLib namespace present for the product's using directives.</summary>
internal static class NamespaceMarker
{
}
