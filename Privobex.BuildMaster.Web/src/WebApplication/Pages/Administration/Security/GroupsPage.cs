/*
 * Shows the groups page for the current user directory. AddMainContent checks the directory's
 * type. For the built-in directory it builds a table with CreateGroupsTable, where each group row
 * lists its members and has a delete button. Every other directory gets a notice in place of the
 * table. Deleting goes through the DeleteGroup Ajax method, and the modal links, the delete
 * buttons and the Create Group button all point back at the same table instance, so it refreshes
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltIn;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensions.UserDirectories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [CanonicalUrl("/administration/security/groups")]
    [PageTitle("Groups - Security")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSecurity)]
    internal sealed class GroupsPage : SecurityPageBase
    {
        /// <summary>
        /// These are the names of the built-in Everyone and Authenticated pseudo-groups. Stored
        /// groups with these names are flagged in the list.
        /// </summary>
        internal static IEnumerable<string> ReservedGroupNames { get; } = new[] { ((IUserDirectoryPrincipal)Privobex.Extensibility.UserDirectories.UserDirectory.EveryoneGroup).Name, ((IUserDirectoryPrincipal)Privobex.Extensibility.UserDirectories.UserDirectory.AuthenticatedGroup).Name };

        public static string BuildUrl(int? userDirectoryId) => SecurityPageBase.BuildUrlBase<GroupsPage>(userDirectoryId);

        /// <summary>
        /// Called from each row's delete button, which passes the group's name. Clearing the cached
        /// user context afterwards stops members from keeping privileges that came from the deleted
        /// group.
        /// </summary>
        [AjaxMethod]
        private static void DeleteGroup(string groupName)
        {
            DB.Users_DeleteGroup(groupName);
            UserContext.InvalidateCache();
        }

        private static StyledTable CreateGroupsTable()
        {
            var users = DB.Users_GetUsers();
            // Each assignment row carries a group name and a user name. The join below uses the
            // group name to gather each group's members.
            var allAssignments = DB.Users_GetUserGroups();

            // Every modal link and delete button in the rows is given this table as UpdateOnClose,
            // so the table is re-rendered once they finish.
            var tblGroups = new StyledTable(
                new StyledTableHeaderRow("Name", new StyledTableHeaderCell("Members") { Width = 350 }, new StyledTableHeaderCell() { Width = 50 })
            ) { ID = "tblGroups" };

            // A group join keeps groups that have no members, with an empty list. Groups and their
            // members are both sorted by name.
            var groups = from g in DB.Users_GetGroups()
                         join u in allAssignments on g.Group_Name equals u.Group_Name into groupUsers
                         orderby g.Group_Name
                         select new { g.Group_Name, Users = groupUsers.OrderBy(u => u.User_Name).Select(u => u.User_Name).ToList() };

            foreach (var group in groups)
            {
                var nameCell = new StyledTableCell(
                    new InlineButtonContainer(new UserGroupButtonLink(group.Group_Name))
                    {
                        Small = true
                    }
                );

                // The match ignores case, so "everyone" is flagged as well as the exact name.
                if (ReservedGroupNames.Contains(group.Group_Name, StringComparer.OrdinalIgnoreCase))
                {
                    nameCell.Controls.Add(InfoBox.Warning("This group name is reserved for an internal pseudo-group. The hard-coded behavior of the internal group will take precedence."));
                }
                // This check is separate from the one above, so a row can show both the warning
                // and the error. A reserved user name used as a group name gets an error, while a
                // reserved group name only gets a warning.
                if (UsersPage.ReservedUserNames.Contains(group.Group_Name, StringComparer.OrdinalIgnoreCase))
                {
                    nameCell.Controls.Add(InfoBox.Error("This is a reserved user name. A group with this name may cause hard-to-diagnose issues."));
                }
                // When a group has members, each one becomes a modal link to edit that user, and
                // Interleave puts ", " between the links. For example, members "a" and "b" render
                // as "a, b". A group with no members shows an italic "none".
                tblGroups.Rows.Add(
                    new StyledTableRow(
                        nameCell,
                        new InlineButtonContainer((group.Users.Count > 0) ?
                                                   (object)group.Users.Select(un =>
                                                       new ModalHyperLink(CreateOrEditUserPage.BuildUrl(un), un) { UpdateOnClose = tblGroups }
                                                   ).Interleave(() => new LiteralHtml(", "))
                                                 :
                                                   new I("none")
                                                 )
                        {
                            Small = true
                        },
                        new ActionButtonContainer(
                            new SmallDeleteActionButton(ActionHandlerDirective.Create<string>(DeleteGroup, group.Group_Name), "Are you sure you want to delete the " + group.Group_Name + " group? This may impact members' privileges.") { UpdateOnClose = tblGroups }
                        )
                    )
                );
            }

            return tblGroups;
        }

        protected override void AddMainContent(ContentContainer mainContent)
        {
            // Only the built-in directory stores groups here, so only it shows the table and the
            // Create Group button. Other directories show a notice instead.
            if (this.UserDirectory is BuiltInDirectory)
            {
                // The same table is handed to the Create Group button, so a newly created group
                // appears in it once the modal closes.
                var tblGroups = CreateGroupsTable();
                mainContent.Controls.Add(
                    tblGroups,
                    new ActionButtonContainer(
                        CreateTestPrivilegesButton(),
                        new OpenModalButtonLink(CreateOrEditGroupPage.BuildUrl(null), "Create Group") { UpdateOnClose = tblGroups }
                    )
                );
            }
            else if (this.UserDirectory is HybridUserDirectory)
            {
                mainContent.Controls.Add(
                    CreateHybridDirectoryNotice(),
                    new ActionButtonContainer(
                        CreateTestPrivilegesButton()
                    )
                );
            }
            else
            {
                // Reached by any directory that is neither the built-in directory nor a hybrid
                // directory. The notice names that directory's type.
                var type = this.UserDirectory.GetType();
                // Uses the directory type's DisplayName attribute if it has one, and falls back to
                // the type name.
                var displayName = type.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? type.Name;
                mainContent.Controls.Add(
                    CreateDirectoryNotice(displayName),
                    new ActionButtonContainer(
                        CreateTestPrivilegesButton()
                    )
                );
            }
        }
    }
}
