// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>A source of npm packages.</summary>
public interface INpmPackageSource : IPackageSource
{
}
