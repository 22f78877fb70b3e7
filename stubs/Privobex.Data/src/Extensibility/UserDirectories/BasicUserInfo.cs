// Replacement for the maker's user directory library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>A user with a fixed set of groups; names compare without regard to case.</summary>
public class BasicUserInfo : IUserDirectoryUser
{
    private readonly HashSet<string> groups;

    public BasicUserInfo(string name, string displayName, string emailAddress)
        : this(name, displayName, emailAddress, null)
    {
    }
    public BasicUserInfo(string name, string displayName, string emailAddress, IEnumerable<string> groups)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.DisplayName = string.IsNullOrEmpty(displayName) ? name : displayName;
        this.EmailAddress = emailAddress;
        this.groups = new HashSet<string>(groups ?? [], StringComparer.OrdinalIgnoreCase);
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string EmailAddress { get; }
    public IEnumerable<string> Groups => this.groups;

    public virtual bool IsMemberOfGroup(string groupName) => groupName != null && this.groups.Contains(groupName);
    public ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default) => new(this.IsMemberOfGroup(groupName));

    public bool Equals(IUserDirectoryUser other) => this.Equals((IUserDirectoryPrincipal)other);
    public bool Equals(IUserDirectoryPrincipal other) => other is IUserDirectoryUser && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object obj) => this.Equals(obj as IUserDirectoryPrincipal);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}
