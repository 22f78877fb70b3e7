// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.DependencyScan;

/// <summary>A package a project depends on.</summary>
public sealed class DependencyPackage
{
    public DependencyPackage(string group, string name, string version, string type)
    {
        this.Group = group ?? string.Empty;
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.Version = version ?? string.Empty;
        this.Type = type;
    }

    public string Group { get; }
    public string Name { get; }
    public string Version { get; }
    /// <summary>The package type as package URLs name it (nuget, npm, pypi, conda).</summary>
    public string Type { get; }

    /// <summary>The package URL: pkg:type/[group/]name@version.</summary>
    public string PUrl => "pkg:" + this.Type + "/" + (string.IsNullOrEmpty(this.Group) ? string.Empty : Uri.EscapeDataString(this.Group) + "/") + Uri.EscapeDataString(this.Name) + (string.IsNullOrEmpty(this.Version) ? string.Empty : "@" + Uri.EscapeDataString(this.Version));
}
