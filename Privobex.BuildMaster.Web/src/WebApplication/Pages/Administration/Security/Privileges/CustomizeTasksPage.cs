/*
 * Builds the administration page that lists custom roles. One stored-procedure call loads every
 * role along with its task links, and the tasks are grouped per role. Each role gets a table row
 * with a modal edit link, a summary text and a delete icon. The delete icon calls DeleteRole
 * through an AJAX action after the user confirms, then refreshes the table. A button below the
 * table opens the create page in a modal.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

#nullable disable

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.Privileges
{
    /// <summary>
    /// Lists every custom role ("task") with its tasks and links each row to edit or delete it;
    /// only users holding the security administration task reach it.
    /// </summary>
    [CanonicalUrl("/administration/security/customize-tasks")]
    [PageTitle("Customize Tasks")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Administration_Security)]
    internal sealed class CustomizeTasksPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CustomizeTasksPage>();

        /// <summary>
        /// Reached only through the ActionHyperLink built for each row, which passes that row's
        /// Role_Id.
        /// </summary>
        [AjaxMethod]
        private static void DeleteRole(int roleId)
        {
            DB.Security_DeleteRole(roleId);
            // Cached user permissions would otherwise keep granting the deleted role's tasks until
            // the cache expired.
            UserContext.InvalidateCache();
        }

        protected override void CreateChildControls()
        {
            // The third header cell has no text; it reserves a 75-wide column for the delete icon.
            StyledTable tblRoles = new StyledTable(
                new StyledTableHeaderRow(
                    "Task",
                    "Description",
                    new StyledTableHeaderCell() { Width = 75 }
                )
            )
            {
                // Each delete link names this table as UpdateOnClose, so the table gets a fixed ID
                // it can be found by.
                ID = "tblRoles"
            };

            // Null is passed as the role argument here to get the full list. The result carries
            // both the Roles and the RoleTasks_Extended tables that the query below joins.
            var roles = StoredProcs.Security_GetRole(null).Execute();

            // Group join keeps roles that have no tasks, giving them an empty list; both roles and
            // their task names come out alphabetical.
            var rolesWithTasks =
                from r in roles.Roles
                join t in roles.RoleTasks_Extended on r.Role_Id equals t.Role_Id into roleTasks
                let tasks = roleTasks.OrderBy(t => t.Task_Name).Select(t => t.Task_Name).ToList()
                orderby r.Role_Name
                select new { r.Role_Id, r.Role_Name, r.Role_Description, Tasks = tasks };

            // Rows are added in the query's alphabetical order. If there are no roles, only the
            // header row remains.
            foreach (var item in rolesWithTasks)
            {
                // The description wins when present; otherwise the joined task names show, e.g.
                // "Build, Deploy".
                tblRoles.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink(
                            CreateOrEditTaskPage.BuildUrl(item.Role_Id),
                            item.Role_Name
                        ),
                        AH.CoalesceString(item.Role_Description, string.Join(", ", item.Tasks)),
                        new Div(
                            new ActionHyperLink(
                                ActionHandlerDirective.Create<int>(DeleteRole, item.Role_Id)
                            )
                            {
                                Class = "icon delete",
                                UpdateOnClose = tblRoles,
                                ConfirmationMessage = "Are you sure you want to delete the \"" + item.Role_Name + "\" task? Deleting a task may result in users becoming locked out of the system."
                            }
                        )
                        {
                            // Right-aligns the delete icon inside its narrow column.
                            Style = "text-align: right;"
                        }
                    )
                );
            }

            // The heading reuses the page title. The Security crumb links to the tasks page with
            // null as its argument.
            this.MainContent.Add(
                new ISimpleControl[]
                {
                    new Banner(
                        new BannerSection(
                            new Breadcrumb
                            {
                                { "Administration", AdministrationOverviewPage.BuildUrl() },
                                { "Security", TasksPage.BuildUrl(null) },
                            },
                            new H1(this.Title)
                        )
                    ),
                    new ContentContainer(
                        tblRoles,
                        new ActionButtonContainer(
                            new OpenModalButtonLink()
                            {
                                InnerText = "Create Custom Task",
                                Href = CreateOrEditTaskPage.BuildUrl()
                            }
                        )
                    )
                }
            );
        }
    }
}
