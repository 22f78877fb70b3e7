// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.SecureResources;

/// <summary>The scope in which a resource name is looked up.</summary>
public interface IResourceResolutionContext
{
    int? ApplicationId { get; }
}
