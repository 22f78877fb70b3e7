// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>A source of universal packages.</summary>
public interface IUniversalPackageSource : IPackageSource
{
    string ApiEndpointUrl { get; }
}
