// Replacement for the maker's core library: only the members this product calls.
using Newtonsoft.Json.Linq;

namespace Privobex.UPack.Net;

/// <summary>A package as a feed's package list or search gives it.</summary>
public sealed class RemoteUniversalPackage
{
    internal RemoteUniversalPackage(JObject obj)
    {
        this.FullName = new UniversalPackageId((string)obj["group"], (string)obj["name"]);
        this.LatestVersion = UniversalPackageVersion.TryParse((string)obj["latestVersion"]);
        this.Title = (string)obj["title"];
        this.Description = (string)obj["description"];
        this.Downloads = (long?)obj["downloads"] ?? 0;
        this.AllVersions = (obj["versions"] as JArray)?.Select(v => UniversalPackageVersion.TryParse((string)v)).Where(v => v != null).ToArray() ?? [];
    }

    public UniversalPackageId FullName { get; }
    public string Group => this.FullName.Group;
    public string Name => this.FullName.Name;
    public UniversalPackageVersion LatestVersion { get; }
    public IReadOnlyList<UniversalPackageVersion> AllVersions { get; }
    public string Title { get; }
    public string Description { get; }
    public long Downloads { get; }
}
