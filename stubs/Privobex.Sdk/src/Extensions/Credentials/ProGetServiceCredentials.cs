// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.Security;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensions.Credentials;

/// <summary>The URL of a package server and an API key or user name and password for it.</summary>
[DisplayName("ProGet")]
[ScriptAlias("ProGet")]
public sealed class ProGetServiceCredentials : SecureCredentials
{
    [Persistent]
    [DisplayName("ProGet URL")]
    public string ServiceUrl { get; set; }
    [Persistent(Encrypted = true)]
    [DisplayName("API key")]
    public string APIKey { get; set; }
    [Persistent]
    [DisplayName("User name")]
    public string UserName { get; set; }
    [Persistent(Encrypted = true)]
    [DisplayName("Password")]
    public string Password { get; set; }

    public override RichDescription GetDescription() => new RichDescription(this.ServiceUrl ?? "(no URL)");

    /// <summary>The credentials named "ProGet" in the global scope, when there are some of this type.</summary>
    public static ProGetServiceCredentials TryCreateDefault() => TryCreate("ProGet", CredentialResolutionContext.None) as ProGetServiceCredentials;
}
