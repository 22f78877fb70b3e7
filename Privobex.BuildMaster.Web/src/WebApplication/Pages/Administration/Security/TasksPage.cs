/*
 * Lists each role, called a task here, with the users and groups permitted or restricted for it,
 * grouped by scope. CreateTasksTable loads all privileges once and groups each role's privileges
 * under a scope string. It renders one table body per role and also returns the id of any
 * Administer privilege held by Anonymous. AddMainContent places the table under notices that
 * depend on that id and on the license type, then adds buttons for testing, customizing and adding
 * privileges. Removal goes through the RemovePrivilege ajax method, and the add and delete buttons
 * redraw the table when they close.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.Privileges;
using Privobex.BuildMaster.Web.Security;
using System.Threading.Tasks;
using Privobex.BuildMaster.Licensing;
using Privobex.Licensing;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [CanonicalUrl("/administration/security/tasks")]
    [PageTitle("Tasks - Security")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ConfigureLocalSecurity)]
    internal sealed class TasksPage : SecurityPageBase
    {
        public static string BuildUrl(int? userDirectoryId) => SecurityPageBase.BuildUrlBase<TasksPage>(userDirectoryId);

        [AjaxMethod]
        private static async Task RemovePrivilege(int privilegeId)
        {
            // After the delete completes, the cached web user context is invalidated.
            await new DB.Context(false).Security_RemovePrivilegeAsync(privilegeId);
            WebUserContext.InvalidateCache();
        }
        /// <summary>
        /// Renders one principal as a styled badge carrying a delete button; callers pass the whole
        /// table as updateOnClose so it redraws after a removal.
        /// </summary>
        private Element CreatePrivilegeControl(Element updateOnClose, Privileges_Extended privilege)
        {
            var privControl = new Span(
                privilege.Principal_Name,
                new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int>(RemovePrivilege, privilege.Privilege_Id))
                {
                    UpdateOnClose = updateOnClose
                }
            );
            // Only code "U" gets the grey user styling; every other principal type code is styled
            // as a purple group.
            if (privilege.PrincipalType_Code == "U")
                privControl.Classes.AddRange(new[] { "button", "solid", "grey", "user", "default-hovered" });
            else
                privControl.Classes.AddRange(new[] { "button", "solid", "purple", "group", "default-hovered" });
            // Only privilege type "D" gets the deny class; every other code is shown without it.
            if (privilege.PrivilegeType_Code == "D")
                privControl.Classes.Add("deny");

            return privControl;
        }
        private (StyledTable privilegeTable, int? adminAnonPrivId) CreateTasksTable()
        {
            var allPrivileges = DB.Security_GetPrivileges();
            // The scope key joins application group, application and environment names with
            // spaces. Null names concatenate as empty strings, so "Web", "Shop" and a null
            // environment give "Web Shop ", and all three null give two spaces.
            var tasksByScope =
                (
                    from role in DB.Security_GetRoles()
                    let rolePrivs =
                        (
                            from p in allPrivileges
                            where p.Role_Id == role.Role_Id
                            group p by p.ApplicationGroup_Name + " " + p.Application_Name + " " + p.Environment_Name into scopedPrivs
                            select scopedPrivs
                        )
                    select new
                    {
                        // A role without a name is shown by id, e.g. "(ID=7)".
                        role.Role_Id,
                        Role_Name = role.Role_Name ?? $"(ID={role.Role_Id})",
                        Scopes = rolePrivs
                    }
                );

            // Casting to int? makes FirstOrDefault return null rather than 0 when no Anonymous
            // Administer privilege exists.
            var adminAnonPrivId =
                (
                    from p in allPrivileges
                    where p.Role_Name == "Administer"
                    where p.Principal_Name == "Anonymous"
                    select (int?)p.Privilege_Id
                ).FirstOrDefault();

            var privilegeTable = new StyledTable(
                new StyledTableHeaderRow("Task", "Scope", "Users & Groups")
            )
            {
                ID = "tblTasks"
            };
            foreach (var task in tasksByScope)
            {
                // Materialized so the scope count can drive the rowspan and the empty case before
                // iterating.
                var scopes = task.Scopes.ToList();
                var firstCell = new StyledTableCell(task.Role_Name);
                // A task with no privileges gets a single row whose second cell spans the scope
                // and principal columns.
                if (scopes.Count == 0)
                {
                    privilegeTable.Controls.Add(
                        new Tbody(
                            new StyledTableRow(
                                firstCell,
                                new StyledTableCell(
                                    new I("No principals have permissions or restrictions for this task.")
                                )
                                {
                                    ColumnSpan = 2 // scope and controls
                                }
                            )
                        )
                    );
                    continue; // to the next task
                }

                // With three scopes the task cell gets rowspan 3 and is placed only in the first
                // of the three rows.
                if (scopes.Count > 1)
                    firstCell.Attributes.Add("rowspan", scopes.Count.ToString());

                // One tbody per task keeps each rowspan inside its own group of rows.
                var currenttbody = new Tbody();
                privilegeTable.Controls.Add(currenttbody);

                bool firstRow = true;

                foreach (var scopedPrivs in scopes)
                {
                    var privRow = new StyledTableRow();
                    currenttbody.Controls.Add(privRow);

                    if (firstRow)
                    {
                        if (scopes.Count > 1)
                            privRow.Class = "multi-scoped";

                        privRow.Controls.Add(firstCell);
                        firstRow = false;
                    }

                    // A whitespace-only key means all three scope names were empty, shown as
                    // "system".
                    if (string.IsNullOrWhiteSpace(scopedPrivs.Key))
                        privRow.Controls.Add(new StyledTableCell(new I("system")));
                    else
                        privRow.Controls.Add(new StyledTableCell(scopedPrivs.Key));

                    var smallActionButtonContainer = new InlineButtonContainer() { Small = true };
                    privRow.Controls.Add(new StyledTableCell(smallActionButtonContainer));

                    // Badges sort by principal type code, then by name.
                    foreach (var priv in scopedPrivs.OrderBy(p => p.PrincipalType_Code).ThenBy(p => p.Principal_Name))
                    {
                        smallActionButtonContainer.Controls.Add(CreatePrivilegeControl(privilegeTable, priv));
                    }
                }
            }

            return (privilegeTable, adminAnonPrivId);
        }
        protected override void AddMainContent(ContentContainer mainContent)
        {
            // The anonymous privilege id decides which notice is visible.
            var (permissionsTbl, adminAnonPrivId) = this.CreateTasksTable();

            // The Free Edition notice appears only when no Anonymous Administer privilege exists
            // and the current license type is Free; a missing license key makes that comparison
            // false. Add Restriction passes deny: true and Add Permission passes deny: false, and
            // both redraw the table when their modal closes.
            mainContent.Controls.Add(
                new InfoBox(
                    new P(new B("The Anonymous user has been granted Administer access."),
                        @"  While this is the default, ""out of the box"" configuration for on-premise installations of BuildMaster, this is intended for demonstration purposes only", 
                        " and you should adjust the below configuration to properly secure your instance."
                    ),
                    new ActionButtonContainer(
                        new Privobex.Web.Controls.ButtonLinks.ActionButtonLink(ActionHandlerDirective.CreateAsync<int>(RemovePrivilege, adminAnonPrivId.GetValueOrDefault()), "Remove Anonymous Access")
                        {
                            // The whole page reloads, rather than only the table, so this warning
                            // box is hidden once the privilege is gone.
                            RefreshOnClose = true
                        }
                    )
                )
                {
                    // When no such privilege exists the box is hidden, so the 0 from
                    // GetValueOrDefault in its button is never shown.
                    Visible = adminAnonPrivId.HasValue,
                    BoxType = InfoBoxType.Error
                },
                new InfoBox(
                    new P("All authenticated users in BuildMaster Free Edition always have full administrator access regardless of any permissions restricted or granted below.")
                )
                {
                    Visible = !adminAnonPrivId.HasValue && LicensingInformation.Current.LicenseKey?.LicenseType == BuildMasterLicenseType.Free,
                    BoxType = InfoBoxType.Announcement
                },
                permissionsTbl,
                new ActionButtonContainer
                {
                    this.CreateTestPrivilegesButton(),
                    new Privobex.Web.Controls.ButtonLinks.ButtonLink(CustomizeTasksPage.BuildUrl(), "Customize Tasks")
                    {
                        Class = "button solid grey",
                    },
                    new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink(AddPrivilegePage.BuildUrl(deny: true, this.UserDirectoryId), "Add Restriction")
                    {
                        Class = "button solid red",
                        UpdateOnClose = permissionsTbl
                    },
                    new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink(AddPrivilegePage.BuildUrl(deny: false, this.UserDirectoryId), "Add Permission")
                    {
                        Class = "button solid blue",
                        UpdateOnClose = permissionsTbl
                    }
                }
            );
        }
    }
}
