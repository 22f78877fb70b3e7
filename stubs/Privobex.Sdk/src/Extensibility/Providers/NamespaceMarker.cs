// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Providers;

/// <summary>Keeps this namespace of the maker's SDK present for the product's using directives.</summary>
internal static class NamespaceMarker
{
}
