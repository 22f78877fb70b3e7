// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>A source of packages.</summary>
public interface IPackageSource
{
    PackageSourceId SourceId { get; }
}
