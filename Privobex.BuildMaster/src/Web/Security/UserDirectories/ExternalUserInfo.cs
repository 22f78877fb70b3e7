/*
 * Describes a user from an external directory by name, display name, email address and group
 * names. Group checks match both the groups the database records for this name and the groups
 * passed in, ignoring case. Equality and hashing use only Name, ignoring case, so two instances
 * with names "alice" and "ALICE" are equal whatever their other fields hold.
 */
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.Security.UserDirectories;

public sealed class ExternalUserInfo : IUserDirectoryUser, IUserDirectoryPrincipal, IEquatable<IUserDirectoryPrincipal>, IEquatable<IUserDirectoryUser>
{
    public ExternalUserInfo(string name, string displayName, string email, string[] groups)
    {
        this.Name = name;
        this.DisplayName = displayName;
        this.EmailAddress = email;
        this.Groups = groups;
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string EmailAddress { get; }
    public string[] Groups { get; }

    public ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken)
    {
        // The database lookup runs on every call and comes first; because || short-circuits,
        // Groups is searched only when the database has no match.
        var isMember = DB.Users_GetUserGroups(this.Name).Any(g => g.Group_Name.Equals(groupName, StringComparison.OrdinalIgnoreCase))
            || this.Groups.Any(g => g.Equals(groupName, StringComparison.OrdinalIgnoreCase));

        return ValueTask.FromResult(isMember);
    }

    /// <summary>
    /// Any principal that is not an ExternalUserInfo, including null, compares unequal, because the
    /// cast yields null.
    /// </summary>
    public bool Equals(IUserDirectoryPrincipal other) => Equals(this, other as ExternalUserInfo);
    public bool Equals(IUserDirectoryUser other) => Equals(this, other as ExternalUserInfo);
    public override bool Equals(object obj) => Equals(this, obj as ExternalUserInfo);
    /// <summary>
    /// Matches Equals by hashing with the same ignore-case comparer; a null Name hashes like an
    /// empty string.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? string.Empty);

    public static bool Equals(ExternalUserInfo a, ExternalUserInfo b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a is null || b is null)
            return false;

        return string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }
}
