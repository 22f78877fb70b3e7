// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>Where a host program keeps its extensions.</summary>
public interface IExtensionsManagerHost
{
    string ExtensionsPath { get; }
    string ExtensionsTempPath { get; }
}
