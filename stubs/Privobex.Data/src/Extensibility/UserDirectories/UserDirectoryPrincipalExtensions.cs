// Replacement for the maker's user directory library: only the members this product calls.
using Privobex.Security;

namespace Privobex.Extensibility.UserDirectories;

/// <summary>Group membership and "is this me" asked of any principal, waiting for its directory.</summary>
public static class UserDirectoryPrincipalExtensions
{
    public static bool IsMemberOfGroup(this IUserDirectoryPrincipal principal, string groupName)
        => groupName != null && principal.IsMemberOfGroupAsync(groupName).AsTask().GetAwaiter().GetResult();

    /// <summary>True for the current user, and for a group the current user belongs to; false for null or with no current user.</summary>
    public static bool IsCurrentUser(this IUserDirectoryPrincipal principal)
    {
        var user = UserContext.Current?.UserInfo;
        if (principal == null || user == null)
            return false;

        return principal is IUserDirectoryGroup group ? user.IsMemberOfGroup(group.Name) : principal.Equals(user);
    }
}
