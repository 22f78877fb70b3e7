/*
 * Shows every stored user directory as a table row with three cells: a modal link that opens the
 * create/edit page in edit mode, a link to the tasks page labelled with the directory's privilege
 * counts, and a delete button. Deletion goes through an Ajax method, and CanDeleteDirectory
 * decides both whether each row's button is visible and whether the Ajax call really deletes. The
 * add and hybrid buttons open modal pages and refresh the table when they close. Directory data is
 * read from the database on each render.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    /// <summary>
    /// Lists every directory with its user- and group-level privilege counts, and offers add, edit
    /// and delete.
    /// </summary>
    [PageTitle("Manage User Directories")]
    [CanonicalUrl("/administration/security/manage-directories")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageUserDirectories)]
    internal sealed class ManageUserDirectoriesPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ManageUserDirectoriesPage>();
        }

        /// <summary>
        /// Directory id 1 and the directory configured for web sign-in are never deletable.
        /// </summary>
        private static bool CanDeleteDirectory(int id)
        {
            // For example, if web sign-in uses directory 4, ids 1 and 4 return false and id 2
            // returns true.
            return id != 1 && id != BuildMasterConfig.Web.UserDirectoryId;
        }

        /// <summary>
        /// The row's delete button reaches this through ActionHandlerDirective with that row's id.
        /// An id that fails the check is ignored without any error.
        /// </summary>
        [AjaxMethod]
        private static void DeleteDirectory(int id)
        {
            // The check is repeated here because the Ajax method can be called whether or not the
            // delete button is shown.
            if (CanDeleteDirectory(id))
                DB.UserDirectories_DeleteDirectory(id);
        }

        protected override void CreateChildControls()
        {
            // The empty third header sits over the delete-button column, so the header has the
            // same three columns as each row.
            var tbl = new StyledTable(new StyledTableHeaderRow("Directory", "Privileges Defined", ""))
            {
                ID = "tblUserDirectories"
            };

            // Each stored directory gets its own row, including ones whose configuration fails to
            // load.
            foreach (var d in DB.UserDirectories_GetDirectories())
            {
                try { Factory.CreateUserDirectory(d); }
                catch { }

                // Counts privileges per principal type code. A code with no privileges is missing
                // from the dictionary, so its count reads as 0.
                var privileges = DB.Security_GetPrivileges(d.UserDirectory_Id, null).GroupBy(p => p.PrincipalType_Code).ToDictionary(g => g.Key, g => g.Count());
                // Only the "U" and "G" codes are shown. For example, 3 "U" rows and 1 "G" row give
                // the label "3 user-level / 1 group-level".
                var userPrivCount = privileges.GetValueOrDefault("U");
                var groupPrivCount = privileges.GetValueOrDefault("G");

                // The name link opens the edit page by id. The delete button asks for confirmation
                // and refreshes the page once the action finishes. It is hidden for protected
                // directories, but the server check still applies.
                tbl.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink(CreateOrEditUserDirectoryPage.BuildUrl(d.UserDirectory_Id), d.UserDirectory_Name),
                        new A(TasksPage.BuildUrl(d.UserDirectory_Id), $"{userPrivCount} user-level / {groupPrivCount} group-level"),
                        new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteDirectory, d.UserDirectory_Id))
                        {
                            ConfirmationMessage = "Are you sure you want to delete this directory? It cannot be undone.",
                            RefreshOnClose = true,
                            Visible = CanDeleteDirectory(d.UserDirectory_Id)
                        }
                        
                    )
                );
            }

            // Both modal buttons set UpdateOnClose to the table, so a directory created in either
            // dialog appears without a full page reload.
            this.MainContent.Add(
                new SimpleAdministrationBanner("Manage User Directories"),
                new ContentContainer(
                    InfoBox.Warning(new B("This page is intended for advanced users only. "), "Configuring a user directory incorrectly may result in users (including you) being unable to log-in or use the software."),
                    tbl,
                    new ActionButtonContainer(
                        new LeftAlignedButtonContainer(new ButtonLink(ListSecureCredentialsPage.BuildUrl(), "Secure Credentials") { Class = "button solid grey" }),
                        new OpenModalButtonLink(CreateHybridUserDirectoryPage.BuildUrl(), "Create Hybrid User Directory")
                        {
                            UpdateOnClose = tbl
                        },
                        new OpenModalButtonLink(SelectNewUserDirectoryTypePage.BuildUrl(), "Add User Directory")
                        {
                            UpdateOnClose = tbl
                        }
                    )
                )
            );
        }
    }
}
