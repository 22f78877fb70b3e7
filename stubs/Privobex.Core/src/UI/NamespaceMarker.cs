// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.UI;

/// <summary>Keeps this namespace of the maker's library present for the product's using directives.</summary>
internal static class NamespaceMarker
{
}
