// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensions.Credentials;

/// <summary>An API key or token.</summary>
[DisplayName("Token")]
[ScriptAlias("Token")]
public sealed class TokenCredentials : SecureCredentials
{
    [Persistent(Encrypted = true)]
    [DisplayName("Token")]
    public SecureString Token { get; set; }

    public override RichDescription GetDescription() => new RichDescription("(token)");
}
