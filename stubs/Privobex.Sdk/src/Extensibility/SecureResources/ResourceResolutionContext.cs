// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.SecureResources;

/// <summary>A scope given by an application id.</summary>
public sealed class ResourceResolutionContext : IResourceResolutionContext
{
    public ResourceResolutionContext(int? applicationId) => this.ApplicationId = applicationId;
    public int? ApplicationId { get; }
}
