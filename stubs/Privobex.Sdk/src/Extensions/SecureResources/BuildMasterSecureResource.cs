// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensions.SecureResources;

/// <summary>Another BuildMaster instance (its URL; its API key as the credentials), a source infrastructure is synchronized from.</summary>
[DisplayName("BuildMaster")]
[ScriptAlias("BuildMaster")]
public sealed class BuildMasterSecureResource : SecureResource
{
    [Persistent]
    [DisplayName("BuildMaster URL")]
    public string ServerUrl { get; set; }

    public override RichDescription GetDescription() => new RichDescription(this.ServerUrl ?? "(no URL)");
}
