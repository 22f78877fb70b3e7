/*
 * Builds the admin page that lists built-in users and groups in two tables. Each row has edit and
 * delete buttons that open modal pages, and each table ends with a create button. One
 * Users_GetUser(null) call supplies the user rows and the membership rows. Those membership rows
 * are grouped per user and also joined against Users_GetGroups, so both tables show the same
 * membership snapshot. Everything goes into divContent, which every button names as its
 * UpdateOnClose target. PartialRender writes only that div, so the two tables can be redrawn
 * without the banner.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [CanonicalUrl("/administration/security/built-in")]
    [PageTitle("Manage Built-in Users & Groups")]
    [SecuredTaskRequired(SecuredTask.Security)]
    [Tag("security"), Tag("users")]
    internal sealed class BuiltInUsersPage : BuildMasterPage
    {
        /// <summary>
        /// Takes no arguments because the page always lists every user and group.
        /// </summary>
        public static string BuildUrl()
        {
            return BuildBaseUrl<BuiltInUsersPage>();
        }

        /// <summary>
        /// Shared container for both headings and tables; it sits inside MainContent, is referenced
        /// by each modal button, and is the only thing PartialRender emits.
        /// </summary>
        Div divContent = new Div {
            ID = "content"
        };

        protected override void CreateChildControls()
        {
            // The container is added to MainContent empty and filled further down; the last
            // breadcrumb entry has an empty URL because it is the current page.
            this.MainContent.Add(
                new SHIM__Breadcrumb
                {
					{ "Admin", AdministrationOverviewPage.BuildUrl() },
					{ "Manage Built-In Users & Groups", String.Empty }
                }.ToBanner(false),
                new ContentContainer(
                    this.divContent
                )
            );

            // The null argument's result is used as the complete list of users and of
            // user-to-group rows, and userGroups is reused for the groups table below.
            var privobexUserData = DB.Users_GetUser(null);
            var users = privobexUserData.Users;
            var userGroups = privobexUserData.UserGroups;

            // A group join keeps users who have no membership rows, with an empty Groups list; the
            // query is deferred and runs once, when the foreach enumerates it. For example, rows
            // (alice, Devs) and (alice, Admins) give alice Groups ["Admins", "Devs"], shown as
            // "Admins, Devs".
            var usersAndGroups = from u in users
                                 join g in userGroups
                                 on u.User_Name equals g.User_Name into groupMembership
                                 orderby u.User_Name
                                 // we massage it here to speed performance later; don't want to call ToList() every time
                                 select new
                                 {
                                     User_Name = u.User_Name,
                                     Display_Name = u.Display_Name,
                                     Groups = (from ug in groupMembership
                                               orderby ug.Group_Name
                                               select ug.Group_Name).ToList()
                                 };

            // Four columns; the last, untitled one holds the row's edit and delete buttons.
            var usersTable = new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    "Display Name",
                    new StyledTableHeaderCell("Member Of") { Width = 350 },
                    new StyledTableHeaderCell() { Width = 50 }
                )
            );

            // A null display name renders as an empty cell and an empty group list as "none". Edit
            // opens the create-or-edit user page with the user's name, and delete opens a 350x200
            // modal; both refresh divContent when closed.
            foreach(var userWithGroup in usersAndGroups)
                usersTable.Rows.Add(
                    new StyledTableRow(
                        userWithGroup.User_Name,
                        userWithGroup.Display_Name ?? string.Empty,
                        userWithGroup.Groups.Count > 0 ? string.Join(", ", userWithGroup.Groups) : "none",
                        new ActionButtonContainer(
                             new SmallEditButton
                             {
                                 Href = BuiltIn.CreateOrEditUserPage.BuildUrl(userWithGroup.User_Name),
                                 UpdateOnClose = divContent
                             },
                             new SmallDeleteButton()
                             {
                                 Href = DeleteUserPage.BuildUrl(userWithGroup.User_Name),
                                 UpdateOnClose = divContent,
                                 ModalWidth = 350,
                                 ModalHeight = 200
                             }
                            )
                        )
                     );

            // The trailing row spans all four columns and calls CreateOrEditUserPage.BuildUrl()
            // with no name, to add a new user.
            usersTable.Rows.Add(
                new StyledTableRow(
                    new StyledTableCell(
                        new ActionButtonContainer(
                            new OpenModalButtonLink
                            {
                                InnerText = "Create User",
                                Href = BuiltIn.CreateOrEditUserPage.BuildUrl(),
                                UpdateOnClose = divContent
                            }
                        )
                    ) { ColumnSpan = 4 }
                )
            );

            this.divContent.Controls.Add(
                new H1("Users"),
                usersTable);

            // Groups without any membership rows still appear, with an empty Users list that
            // renders as "none". Members are sorted by user name and groups by group name.
            var groups = from g in DB.Users_GetGroups()
                         join u in userGroups
                         on g.Group_Name equals u.Group_Name into groupUsers
                         orderby g.Group_Name
                         // we massage it here to speed performance later; don't want to call ToList() every time
                         select new
                         {
                             Group_Name = g.Group_Name,
                             Users = (from gu in groupUsers
                                      orderby gu.User_Name
                                      select gu.User_Name).ToList()
                         };

            // Three columns here, because groups have no display name.
            var groupsTable = new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    new StyledTableHeaderCell("Members") { Width = 350 },
                    new StyledTableHeaderCell() { Width = 50 }
                )
            );

            // Same row layout as the users table, but pointing to the group edit page and
            // DeleteGroupPage.
            foreach (var group in groups)
                groupsTable.Rows.Add(
                    new StyledTableRow(
                        group.Group_Name,
                        group.Users.Count > 0 ? string.Join(", ", group.Users) : "none",
                        new ActionButtonContainer(
                             new SmallEditButton { 
                                 Href = BuiltIn.CreateOrEditGroupPage.BuildUrl(group.Group_Name),
                                 UpdateOnClose = divContent
                             },
                             new SmallDeleteButton
                             {
                                 Href = DeleteGroupPage.BuildUrl(group.Group_Name),
                                 UpdateOnClose = divContent,
                                 ModalWidth = 350,
                                 ModalHeight = 200
                             }
                            )
                        )
                     );

            // The Create Group link is not wrapped in an ActionButtonContainer and spans the
            // table's three columns.
            groupsTable.Rows.Add(
                new StyledTableRow(
                    new StyledTableCell(
                        new OpenModalButtonLink
                        {
                            InnerText = "Create Group",
                            Href = CreateGroupPage.BuildUrl(),
                            UpdateOnClose = divContent
                        }
                    ) { ColumnSpan = 3 }
                ));

            this.divContent.Controls.Add(
                new H1("Groups"),
                groupsTable
            );
        }
        /// <summary>
        /// Ignores data and writes only divContent, the content that the modal buttons mark for
        /// update.
        /// </summary>
        protected override void PartialRender(System.Web.UI.HtmlTextWriter writer, string data)
        {
            divContent.RenderControl(writer);
        }
    }


}
