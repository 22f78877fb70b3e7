// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.DependencyScan;

/// <summary>The application that consumes the scanned packages.</summary>
public sealed class PackageConsumer
{
    public string Name { get; set; }
    public string Version { get; set; }
}
