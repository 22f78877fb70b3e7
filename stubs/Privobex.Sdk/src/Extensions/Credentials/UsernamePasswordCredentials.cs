// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensions.Credentials;

/// <summary>A user name and a password.</summary>
[DisplayName("Username & Password")]
[ScriptAlias("UsernamePassword")]
public sealed class UsernamePasswordCredentials : SecureCredentials
{
    [Persistent]
    [DisplayName("User name")]
    public string UserName { get; set; }
    [Persistent(Encrypted = true)]
    [DisplayName("Password")]
    public SecureString Password { get; set; }

    public override RichDescription GetDescription() => new RichDescription(this.UserName ?? string.Empty);
}
