// Replacement for the maker's user directory library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>A group known by name alone; names compare without regard to case.</summary>
public class BasicGroupInfo : IUserDirectoryGroup
{
    public BasicGroupInfo(string name) : this(name, name)
    {
    }
    public BasicGroupInfo(string name, string displayName)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DisplayName = displayName ?? name;
    }

    public string Name { get; }
    public string DisplayName { get; }

    /// <summary>Groups are not members of other groups here.</summary>
    public ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default) => new(false);

    public bool Equals(IUserDirectoryGroup other) => this.Equals((IUserDirectoryPrincipal)other);
    public bool Equals(IUserDirectoryPrincipal other) => other is IUserDirectoryGroup && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object obj) => this.Equals(obj as IUserDirectoryPrincipal);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}
