using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>
/// The older provider over the product's own users and groups (the built-in directory).
/// </summary>
public sealed class BuildMasterUserDirectoryProvider : UserDirectoryProviderBase
{
    public override UserInfo GetUser(string userName)
    {
        var user = DB.Users_GetUsers(userName).FirstOrDefault();
        return user == null ? null : new UserInfo(user.User_Name, user.Display_Name, DB.Users_GetUserGroups(user.User_Name).Select(g => g.Group_Name));
    }

    public override GroupInfo GetGroup(string groupName)
        => DB.Users_GetGroups().Where(g => string.Equals(g.Group_Name, groupName, StringComparison.OrdinalIgnoreCase)).Select(g => new GroupInfo(g.Group_Name)).FirstOrDefault();

    public override IEnumerable<IPrincipalInfo> FindUsers(string searchText)
        => DB.Users_GetUsers().Where(u => Matches(u.User_Name, searchText) || Matches(u.Display_Name, searchText)).Select(u => new UserInfo(u.User_Name, u.Display_Name));

    public override IEnumerable<IPrincipalInfo> FindGroups(string searchText)
        => DB.Users_GetGroups().Where(g => Matches(g.Group_Name, searchText)).Select(g => new GroupInfo(g.Group_Name));

    public override IEnumerable<IPrincipalInfo> FindUsersAndGroups(string searchText) => this.FindUsers(searchText).Concat(this.FindGroups(searchText));

    /// <summary>The users and groups are the database's own, so there is nothing to connect to.</summary>
    public override void ValidateConnection()
    {
    }

    public override string ToString() => "Built-in";

    private static bool Matches(string value, string searchText) => value?.IndexOf(searchText ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0;
}
