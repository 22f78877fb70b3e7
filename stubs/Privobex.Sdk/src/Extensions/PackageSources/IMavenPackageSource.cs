// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>A source of Maven packages.</summary>
public interface IMavenPackageSource : IPackageSource
{
}
