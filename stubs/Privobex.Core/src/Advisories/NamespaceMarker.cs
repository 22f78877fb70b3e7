// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Advisories;

/// <summary>Keeps this namespace of the maker's library present for the product's using directives (no type of it is called).</summary>
internal static class NamespaceMarker
{
}
