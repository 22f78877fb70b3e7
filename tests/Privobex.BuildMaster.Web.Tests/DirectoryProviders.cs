using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Serialization;
using Directory = Privobex.BuildMaster.Extensibility.Providers.Directory;
using UserDirectory = Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>A directory provider of the oldest model over the product's own users and groups.</summary>
    public sealed class BuiltInUsersDirectoryProvider : Directory.DirectoryProviderBase
    {
        public override Directory.UserInfo[] GetAllUsers()
            => DB.Users_GetUsers().Select(u => new Directory.UserInfo(u.User_Name, u.Display_Name, u.Email_Address)).ToArray();
        public override string[] GetAllGroupNames() => DB.Users_GetGroups().Select(g => g.Group_Name).ToArray();
        public override void ValidateConnection() { }
    }

    /// <summary>A user directory provider of the older model over the product's own users and groups.</summary>
    public sealed class BuiltInUsersUserDirectoryProvider : UserDirectory.UserDirectoryProviderBase
    {
        [Persistent]
        public string Description { get; set; }

        public override UserDirectory.UserInfo GetUser(string userName)
            => DB.Users_GetUsers().Where(u => string.Equals(u.User_Name, userName, System.StringComparison.OrdinalIgnoreCase)).Select(u => new UserDirectory.UserInfo(u.User_Name, u.Display_Name)).FirstOrDefault();
        public override UserDirectory.GroupInfo GetGroup(string groupName)
            => DB.Users_GetGroups().Where(g => string.Equals(g.Group_Name, groupName, System.StringComparison.OrdinalIgnoreCase)).Select(g => new UserDirectory.GroupInfo(g.Group_Name)).FirstOrDefault();
        public override IEnumerable<UserDirectory.IPrincipalInfo> FindUsers(string searchText)
            => DB.Users_GetUsers().Where(u => u.User_Name.IndexOf(searchText ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0).Select(u => new UserDirectory.UserInfo(u.User_Name, u.Display_Name));
        public override IEnumerable<UserDirectory.IPrincipalInfo> FindGroups(string searchText)
            => DB.Users_GetGroups().Where(g => g.Group_Name.IndexOf(searchText ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0).Select(g => new UserDirectory.GroupInfo(g.Group_Name));
        public override IEnumerable<UserDirectory.IPrincipalInfo> FindUsersAndGroups(string searchText) => this.FindUsers(searchText).Concat(this.FindGroups(searchText));
        public override void ValidateConnection() { }
    }
}
