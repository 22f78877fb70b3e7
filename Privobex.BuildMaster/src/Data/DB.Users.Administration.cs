using System.Xml.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The built-in user directory's user and group pages, joined to the current Users_ procedures.
    /// </summary>
    public static partial class DB
    {
        public static partial class Outputs
        {
            /// <summary>
            /// The user (all users for a null name), then the groups they belong to.
            /// </summary>
            public sealed class Users_GetUser
            {
                public required IList<Tables.Users> Users { get; init; }
                public required IList<Tables.UserGroups> UserGroups { get; init; }
            }
        }

        public static Outputs.Users_GetUser Users_GetUser(string User_Name) => new()
        {
            Users = Users_GetUsers(User_Name),
            UserGroups = Users_GetUserGroups(User_Name)
        };

        public static void Users_CreateOrUpdateGroup(string Group_Name, string Users_Xml)
        {
            using var context = new Context();
            context.Users_CreateOrUpdateGroup(Group_Name, Users_Xml);
        }

        public sealed partial class Context
        {
            /// <summary>
            /// Creates the group when it is missing; with <paramref name="Users_Xml"/>
            /// (&lt;users&gt;&lt;username&gt;name&lt;/username&gt;...&lt;/users&gt;) those users become its only members.
            /// </summary>
            public void Users_CreateOrUpdateGroup(string Group_Name, string Users_Xml)
            {
                this.Users_CreateGroup(Group_Name);
                if (Users_Xml == null)
                    return;

                var members = new HashSet<string>(XDocument.Parse(Users_Xml).Descendants("username").Select(e => e.Value), StringComparer.OrdinalIgnoreCase);
                var userGroups = this.Users_GetUserGroups(null).ToLookup(g => g.User_Name, g => g.Group_Name, StringComparer.OrdinalIgnoreCase);
                foreach (var user in this.Users_GetUsers(null).ToList())
                {
                    var groups = userGroups[user.User_Name].Where(g => !string.Equals(g, Group_Name, StringComparison.OrdinalIgnoreCase)).ToList();
                    bool member = groups.Count < userGroups[user.User_Name].Count();
                    if (member == members.Contains(user.User_Name))
                        continue;
                    if (!member)
                        groups.Add(Group_Name);
                    this.Users_CreateOrUpdateUser(user.User_Name, user.Display_Name, user.Email_Address, GroupsXml(groups));
                }
            }

            /// <summary>
            /// Users_CreateOrUpdateUser with the groups as the user page writes them
            /// (&lt;groups&gt;&lt;group&gt;name&lt;/group&gt;...&lt;/groups&gt;); the last argument is not stored.
            /// </summary>
            public void Users_CreateOrUpdateUser(string User_Name, string Display_Name, string Email_Address, string Groups_Xml, YNIndicator? Disabled_Indicator)
            {
                var groups = Groups_Xml == null ? null : XDocument.Parse(Groups_Xml).Descendants().Where(e => string.Equals(e.Name.LocalName, "group", StringComparison.OrdinalIgnoreCase)).Select(e => e.Value);
                this.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, groups == null ? null : GroupsXml(groups));
            }

            private static string GroupsXml(IEnumerable<string> groups) => new XElement("Groups", groups.Select(g => new XElement("Group", g))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
