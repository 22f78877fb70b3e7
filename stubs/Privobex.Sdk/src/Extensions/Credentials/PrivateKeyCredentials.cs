// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensions.Credentials;

/// <summary>A user name with a private key (and its passphrase).</summary>
[DisplayName("Private Key")]
[Description("A user name with a private key, used by SSH connections.")]
[ScriptAlias("PrivateKey")]
public sealed class PrivateKeyCredentials : SecureCredentials
{
    [Persistent]
    [DisplayName("User name")]
    public string UserName { get; set; }
    [Persistent(Encrypted = true)]
    [DisplayName("Private key")]
    [Privobex.Web.FieldEditMode(Privobex.Web.FieldEditMode.Multiline)]
    public SecureString PrivateKey { get; set; }
    [Persistent(Encrypted = true)]
    [DisplayName("Passphrase")]
    public SecureString Passphrase { get; set; }

    public override RichDescription GetDescription() => new RichDescription(this.UserName ?? string.Empty);
}
