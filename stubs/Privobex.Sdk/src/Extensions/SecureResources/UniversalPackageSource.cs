// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.PackageSources;
using Privobex.Serialization;

namespace Privobex.Extensions.SecureResources;

/// <summary>A universal package feed (its API endpoint URL and the credentials it uses).</summary>
[DisplayName("Universal Package Source")]
[ScriptAlias("UniversalPackageSource")]
public sealed class UniversalPackageSource : SecureResource, IUniversalPackageSource
{
    [Persistent]
    [DisplayName("API endpoint URL")]
    public string ApiEndpointUrl { get; set; }

    /// <summary>A stored source is reached through the product.</summary>
    public PackageSourceId SourceId => new PackageSourceId(PackageSourceIdFormat.BuildMasterNativeApi, this.ApiEndpointUrl ?? string.Empty);

    /// <summary>The name the source is stored under, when it was found by name.</summary>
    internal string ResourceName { get; set; }

    public override RichDescription GetDescription() => new RichDescription(this.ApiEndpointUrl ?? "(no URL)");

    /// <summary>The name the source is stored under (what a package attached from it records).</summary>
    public override string ToString() => this.ResourceName ?? base.ToString();
}
