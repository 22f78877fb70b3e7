// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Credentials;

/// <summary>A scope given by ids.</summary>
public sealed class CredentialResolutionContext : ICredentialResolutionContext
{
    public static CredentialResolutionContext None { get; } = new CredentialResolutionContext(null, null);

    public CredentialResolutionContext(int? applicationId, int? environmentId = null)
    {
        this.ApplicationId = applicationId;
        this.EnvironmentId = environmentId;
    }

    public int? ApplicationId { get; }
    public int? EnvironmentId { get; }
}
