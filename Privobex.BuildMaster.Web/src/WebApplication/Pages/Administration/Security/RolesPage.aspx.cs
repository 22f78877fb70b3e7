/*
 * Lists every security role with a short summary of its authorized tasks. Each row has buttons
 * that open modals to edit or delete the role. A final row opens EditRolePage with a null id to
 * add a new role. Role and task rows both come from one Security_GetRole(null) call, and tasks are
 * matched to their role by Role_Id.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [CanonicalUrl("/administration/security/roles")]
    [PageTitle("Manage Roles")]
    [SecuredTaskRequired(SecuredTask.Security)]
    [Tag("security")]
    internal sealed class RolesPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildMasterPage.BuildBaseUrl<RolesPage>() ;
        }

        protected override void CreateChildControls()
        {
            var table = new StyledTable();
            // Three columns; the untitled last one, 75 wide, holds the action buttons.
            table.AddHeaderRow()
                .AddHeaderCell("Roles")
                .AddHeaderCell("Authorized Tasks")
                .AddHeaderCell("")
                .WidthLastCell(75);

            var rolesData = StoredProcs.Security_GetRole(null).Execute();

            using (var roleEn = rolesData.Roles.GetEnumerator())
            {
                // Each role adds one row, in the order the stored procedure returns them.
                while (roleEn.MoveNext())
                {
                    var role = roleEn.Current;

                    // Takes 13 rows in returned order before sorting, so a 13th task means the
                    // role has more than 12. The query is deferred and is evaluated once by Count
                    // and again by Join. For a role with 20 tasks, 13 are taken and sorted, and
                    // the first 12 are shown followed by "...".
                    var tasks = rolesData.RoleTasks_Extended.Where(rt => rt.Role_Id == role.Role_Id).Take(13).Select(rt => rt.Task_Name).OrderBy(rt => rt);

                    // A role with exactly 12 tasks gives a count of 12, so it shows all of them
                    // with no trailing "...".
                    var full = tasks.Count() == 13;

                    table.AddRow()
                        .AddCell(role.Role_Name)
                        .AddCell(String.Join("; ", tasks.Take(12)) + (full ? "..." : ""))
                        .AddCell(
                            new ActionButtonContainer(
                                 new SmallEditButton
                                 {
                                     Href = EditRolePage.BuildUrl(role.Role_Id),
                                     ModalWidth = 800,
                                     ModalHeight = 600,
                                     Resizable = true                                     
                                 },
                                 new SmallDeleteButton
                                 {
                                     Href = DeleteRolePage.BuildUrl(role.Role_Id),
                                     ModalHeight = 300                                     
                                 }                          
                                )
                            );
                }


            }

            // The Add Role cell spans as many columns as Rows[0], the header row added first,
            // which has three cells.
            table.AddRow()
                .AddCell(new ActionButtonContainer(
                     new OpenModalButtonLink
                     {
                         InnerText = "Add Role",
                         Href = EditRolePage.BuildUrl(null),
                         ModalWidth = 800,
                         ModalHeight = 600                         
                     }
                    )
                ).ColSpanLastCell(table.Rows[0].Cells.Count);


            // The table is added to the page only after all its rows are built, beneath the
            // breadcrumb banner.
            this.MainContent.Add(
                new SHIM__Breadcrumb
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Manage Roles", String.Empty }
                }.ToBanner(false),
                new ContentContainer(
                    table
                )
            );
        }
    }
}
