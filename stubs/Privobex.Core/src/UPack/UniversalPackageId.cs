// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.UPack;

/// <summary>A package's group (may be empty, parts separated by '/') and name, written "group/name".</summary>
[Serializable]
public sealed class UniversalPackageId : IEquatable<UniversalPackageId>
{
    public UniversalPackageId(string group, string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentNullException(nameof(name));
        this.Group = string.IsNullOrEmpty(group) ? null : group.Trim('/');
        this.Name = name;
    }

    /// <summary>Reads "group/name" or "name".</summary>
    public UniversalPackageId(string fullName)
    {
        if (string.IsNullOrWhiteSpace(fullName))
            throw new ArgumentNullException(nameof(fullName));
        var trimmed = fullName.Trim().Trim('/');
        int index = trimmed.LastIndexOf('/');
        this.Group = index < 0 ? null : trimmed.Substring(0, index);
        this.Name = index < 0 ? trimmed : trimmed.Substring(index + 1);
    }

    public string Group { get; }
    public string Name { get; }

    public static UniversalPackageId Parse(string fullName) => new(fullName);

    public override string ToString() => string.IsNullOrEmpty(this.Group) ? this.Name : this.Group + "/" + this.Name;

    public bool Equals(UniversalPackageId other) => other is not null
        && string.Equals(this.Group ?? string.Empty, other.Group ?? string.Empty, StringComparison.OrdinalIgnoreCase)
        && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object obj) => this.Equals(obj as UniversalPackageId);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.ToString());
}
