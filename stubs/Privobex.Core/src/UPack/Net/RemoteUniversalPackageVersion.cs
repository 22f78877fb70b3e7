// Replacement for the maker's core library: only the members this product calls.
using Newtonsoft.Json.Linq;

namespace Privobex.UPack.Net;

/// <summary>One version of a package as a feed describes it.</summary>
public sealed class RemoteUniversalPackageVersion
{
    internal RemoteUniversalPackageVersion(JObject obj)
    {
        this.FullName = new UniversalPackageId((string)obj["group"], (string)obj["name"]);
        this.Version = UniversalPackageVersion.Parse((string)obj["version"]);
        this.Title = (string)obj["title"];
        this.Description = (string)obj["description"];
        this.Icon = (string)obj["icon"];
        this.Published = (DateTimeOffset?)obj["published"];
        this.Size = (long?)obj["size"] ?? 0;
        this.Downloads = (long?)obj["downloads"] ?? 0;
        var sha1 = (string)obj["sha1"];
        this.SHA1 = string.IsNullOrEmpty(sha1) ? null : HexString.Parse(sha1);
        this.Tags = obj["tags"] switch
        {
            JArray array => string.Join(";", array.Select(t => (string)t)),
            JToken token when token.Type == JTokenType.String => (string)token,
            _ => string.Empty
        };
        // every property the feed gave: a plain value as itself, an array or object as its JSON
        this.AllProperties = obj.Properties().ToDictionary(p => p.Name, p => p.Value is JValue value ? value.Value : (object)p.Value.ToString(Newtonsoft.Json.Formatting.None));
    }

    public UniversalPackageId FullName { get; }
    public string Group => this.FullName.Group;
    public string Name => this.FullName.Name;
    public UniversalPackageVersion Version { get; }
    public string Title { get; }
    public string Description { get; }
    public string Icon { get; }
    /// <summary>The package's tags, separated by ';'.</summary>
    public string Tags { get; }
    public DateTimeOffset? Published { get; }
    public long Size { get; }
    public long Downloads { get; }
    public HexString? SHA1 { get; }
    public IReadOnlyDictionary<string, object> AllProperties { get; }
}
