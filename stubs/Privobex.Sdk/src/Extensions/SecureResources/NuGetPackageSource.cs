// Replacement for the maker's SDK library: the NuGet feed, as the package source administration tab stores a source of that type.
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.PackageSources;
using Privobex.Serialization;

namespace Privobex.Extensions.SecureResources;

/// <summary>A NuGet package feed (its API endpoint URL and the credentials it uses).</summary>
[DisplayName("NuGet Package Source")]
[ScriptAlias("NuGetPackageSource")]
public sealed class NuGetPackageSource : SecureResource, INuGetPackageSource, IPackageFeedSource
{
    [Persistent]
    [DisplayName("API endpoint URL")]
    public string ApiEndpointUrl { get; set; }

    public PackageSourceId SourceId => new PackageSourceId(PackageSourceIdFormat.BuildMasterNativeApi, this.ApiEndpointUrl ?? string.Empty);
    public string FeedUrl => this.ApiEndpointUrl;
    public AttachedPackageType PackageType => AttachedPackageType.NuGet;

    public override RichDescription GetDescription() => new RichDescription(this.ApiEndpointUrl ?? "(no URL)");
}
