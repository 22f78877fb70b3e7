namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>
/// A provider of the older model for a directory of users and groups, which the directory browser
/// searches and checks names against.
/// </summary>
public abstract class UserDirectoryProviderBase : ProviderBase
{
    /// <summary>The user with the name, or null when the directory has none.</summary>
    public abstract UserInfo GetUser(string userName);
    /// <summary>The group with the name (or the directory's nearest match), or null.</summary>
    public abstract GroupInfo GetGroup(string groupName);
    public abstract IEnumerable<IPrincipalInfo> FindUsers(string searchText);
    public abstract IEnumerable<IPrincipalInfo> FindGroups(string searchText);
    public abstract IEnumerable<IPrincipalInfo> FindUsersAndGroups(string searchText);
}
