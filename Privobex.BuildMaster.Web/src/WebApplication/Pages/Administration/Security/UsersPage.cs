/*
 * Renders the user administration page, whose content depends on the type of the current user
 * directory. For the built-in directory it loads users and their group memberships from the
 * database, joins them into a table sorted by name, and adds edit links, per-row delete buttons
 * and a Create User button, all of which refresh the table when they close. For a hybrid or any
 * other directory it shows only a notice and a test-privileges button. User names that clash with
 * reserved pseudo-user or group names get an inline warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltIn;
using Privobex.Extensions.UserDirectories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [CanonicalUrl("/administration/security/users")]
    [PageTitle("Users - Security")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageUsers)]
    internal sealed class UsersPage : SecurityPageBase
    {
        /// <summary>
        /// Names of the anonymous and API-key pseudo-users, matched case-insensitively against each
        /// listed user name.
        /// </summary>
        internal static IEnumerable<string> ReservedUserNames { get; } = new[]
        {
            Privobex.Extensibility.UserDirectories.UserDirectory.AnonymousUser.Name,
            Privobex.Extensibility.UserDirectories.UserDirectory.ApiKeyUser.Name
        };

        /// <summary>
        /// Called through the delete button's action handler in each table row, with that row's
        /// user name.
        /// </summary>
        [AjaxMethod]
        private static void DeleteUser(string userName)
        {
            DB.Users_DeleteUser(userName);
        }

        public static string BuildUrl(int? userDirectoryId = null) => BuildUrlBase<UsersPage>(userDirectoryId);

        private static StyledTable CreateUsersTable()
        {
            var dbResults = DB.Users_GetUsers();

            var users = dbResults;
            var allGroups = DB.Users_GetUserGroups();

            // A group join, so a user with no group rows still appears with an empty membership
            // sequence rather than being dropped.
            var data = from u in users
                       join userGroups in allGroups on u.User_Name equals userGroups.User_Name into usersAndGroups
                       orderby u.User_Name
                       select new { u, userGroups = usersAndGroups };

            var table = new StyledTable(
                new StyledTableHeaderRow("Name", "Display Name", new StyledTableHeaderCell("Member Of") { Width = 350 }, new StyledTableHeaderCell { Width = 50 })
            )
            {
                ID = "tblUsers"
            };

            // Group names are sorted per user, so memberships "Dev" and "Admins" display as
            // Admins, Dev.
            foreach (var user in data.Select(a => new { a.u.User_Name, a.u.Display_Name, Groups = a.userGroups.OrderBy(g => g.Group_Name).Select(g => g.Group_Name).ToList() }))
            {
                // Setting UpdateOnClose to the table re-renders the list after the edit modal
                // closes, so changes show without a page reload.
                var nameCell = new StyledTableCell(new ModalHyperLink(CreateOrEditUserPage.BuildUrl(user.User_Name), user.User_Name) { UpdateOnClose = table });

                // The user is still listed; the warning only flags the clash, and
                // "ANONYMOUS"-style case variants also match because the comparison ignores case.
                if (ReservedUserNames.Contains(user.User_Name, StringComparer.OrdinalIgnoreCase))
                    nameCell.Controls.Add(InfoBox.Warning("This user name is reserved for an internal pseudo-user. The hard-coded behavior of the internal user will take precedence."));

                if (GroupsPage.ReservedGroupNames.Contains(user.User_Name, StringComparer.OrdinalIgnoreCase))
                    nameCell.Controls.Add(InfoBox.Error("This is a reserved group name. A user with this name may cause hard-to-diagnose issues."));

                table.Rows.Add(
                    new StyledTableRow(
                        nameCell,
                        user.Display_Name ?? "",
                        new InlineButtonContainer(user.Groups.Count > 0 ? (object)user.Groups.Select(g => new UserGroupButtonLink(g)) : new I("none")) { Small = true },
                        new ActionButtonContainer(
                            new SmallDeleteActionButton(ActionHandlerDirective.Create<string>(DeleteUser, user.User_Name), $"Are you sure you want to delete the user {user.User_Name}?") { UpdateOnClose = table }
                        )
                    )
                );
            }

            return table;
        }

        protected override void AddMainContent(ContentContainer mainContent)
        {
            // Only the built-in directory gets the editable user table; the other branches show a
            // notice instead.
            if (this.UserDirectory is BuiltInDirectory)
            {
                var table = CreateUsersTable();
                mainContent.Controls.Add(table, new ActionButtonContainer(CreateTestPrivilegesButton(), new OpenModalButtonLink(CreateOrEditUserPage.BuildUrl(), "Create User") { UpdateOnClose = table }));
            }
            else if (this.UserDirectory is HybridUserDirectory)
            {
                mainContent.Controls.Add(CreateHybridDirectoryNotice(), new ActionButtonContainer(CreateTestPrivilegesButton()));
            }
            else
            {
                // Uses the directory type's DisplayName attribute when present, otherwise falls
                // back to the bare type name.
                var displayName = this.UserDirectory.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.UserDirectory.GetType().Name;
                mainContent.Controls.Add(CreateDirectoryNotice(displayName), new ActionButtonContainer(CreateTestPrivilegesButton()));
            }
        }
    }
}
