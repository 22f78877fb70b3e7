// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// The older credentials form, which held both a resource and its secrets. It converts to the newer
/// <see cref="SecureCredentials"/> and <see cref="SecureResource"/>.
/// </summary>
public abstract class ResourceCredentials
{
    protected ResourceCredentials()
    {
    }

    public abstract RichDescription GetDescription();

    /// <summary>The credentials part; by default none.</summary>
    public virtual SecureCredentials ToSecureCredentials() => null;
    /// <summary>The resource part; by default none.</summary>
    public virtual SecureResource ToSecureResource() => null;
}
