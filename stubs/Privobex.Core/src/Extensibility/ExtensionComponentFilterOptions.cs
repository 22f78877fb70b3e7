// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>Which components a query returns.</summary>
[Flags]
public enum ExtensionComponentFilterOptions
{
    None = 0,
    /// <summary>Also components that need configuration before use.</summary>
    IncludeUnconfigured = 1
}
