// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>A package URL: pkg:type/namespace/name@version?qualifiers.</summary>
public sealed class PUrl
{
    private PUrl(string type, string @namespace, string name, string version, string qualifiers)
    {
        this.Type = type;
        this.Namespace = @namespace;
        this.Name = name;
        this.Version = version;
        this.Qualifiers = qualifiers;
    }

    public string Type { get; }
    public string Namespace { get; }
    public string Name { get; }
    public string Version { get; }
    public string Qualifiers { get; }

    public static bool TryParse(string text, out PUrl purl)
    {
        purl = null;
        if (string.IsNullOrWhiteSpace(text) || !text.StartsWith("pkg:", StringComparison.OrdinalIgnoreCase))
            return false;
        var rest = text.Substring(4).TrimStart('/');
        int hash = rest.IndexOf('#');
        if (hash >= 0)
            rest = rest.Substring(0, hash);
        string qualifiers = null;
        int q = rest.IndexOf('?');
        if (q >= 0)
        {
            qualifiers = rest.Substring(q + 1);
            rest = rest.Substring(0, q);
        }
        string version = null;
        int at = rest.LastIndexOf('@');
        if (at > 0 && at > rest.LastIndexOf('/'))
        {
            version = Uri.UnescapeDataString(rest.Substring(at + 1));
            rest = rest.Substring(0, at);
        }
        var parts = rest.Split('/');
        if (parts.Length < 2 || parts.Any(p => p.Length == 0))
            return false;
        var ns = parts.Length > 2 ? string.Join("/", parts.Skip(1).Take(parts.Length - 2).Select(Uri.UnescapeDataString)) : null;
        purl = new PUrl(parts[0].ToLowerInvariant(), ns, Uri.UnescapeDataString(parts[parts.Length - 1]), version, qualifiers);
        return true;
    }

    public override string ToString()
        => "pkg:" + this.Type + "/" + (this.Namespace == null ? string.Empty : this.Namespace + "/") + Uri.EscapeDataString(this.Name)
            + (this.Version == null ? string.Empty : "@" + Uri.EscapeDataString(this.Version))
            + (this.Qualifiers == null ? string.Empty : "?" + this.Qualifiers);
}
