// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>A source of PyPI packages.</summary>
public interface IPyPiPackageSource : IPackageSource
{
}
