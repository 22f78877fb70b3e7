// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensibility.Credentials;

/// <summary>The older credentials for one of the maker's products: its URL and an API key.</summary>
[DisplayName("Privobex Product")]
public sealed class PrivobexProductCredentials : ResourceCredentials
{
    [Persistent]
    public string Host { get; set; }
    [Persistent(Encrypted = true)]
    public SecureString ApiKey { get; set; }
    [Persistent]
    public AuthorizedPrivobexProducts Products { get; set; }

    public override RichDescription GetDescription() => new RichDescription(this.Host ?? "(no host)");

    /// <summary>Package server credentials when these are authorized for it.</summary>
    public override SecureCredentials ToSecureCredentials()
        => (this.Products & AuthorizedPrivobexProducts.ProGet) != 0 ? new ProGetServiceCredentials { ServiceUrl = this.Host, APIKey = AH.Unprotect(this.ApiKey) } : null;
}
