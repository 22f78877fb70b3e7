// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Credentials;

/// <summary>The scope in which a credential name is looked up.</summary>
public interface ICredentialResolutionContext : SecureResources.IResourceResolutionContext
{
    int? EnvironmentId { get; }
}
