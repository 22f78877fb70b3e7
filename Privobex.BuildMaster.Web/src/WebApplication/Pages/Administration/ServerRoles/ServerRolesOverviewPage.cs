/*
 * Lists server roles with their server counts and linked environments, optionally narrowed by an
 * EnvironmentId query-string value. CreateChildControls builds the environment select and the
 * table, then hands both to a SimpleFilter in the head content and puts the select in the banner.
 * BuildTable loads roles and their environment links inside one database context and drops roles
 * linked to any environment outside the fetched environment list. It also adds a placeholder row
 * when no role remains. Create and delete actions appear only to users allowed the
 * ManageServerRoles task, and only while infrastructure sync is off.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles
{
    [PageTitle("Server Roles")]
    [CanonicalUrl("/administration/server-roles")]
    internal sealed class ServerRolesOverviewPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }

        public static string BuildUrl(int? environmentId = null, string status = null)
        {
            return HttpArgumentProvider.BuildUrl<ServerRolesOverviewPage>(Arg(nameof(EnvironmentId), environmentId), Arg(nameof(Status), status));
        }

        protected override void CreateChildControls()
        {
            var canManage = Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ManageServerRoles);

            // The empty-valued first option stands for no environment filter, and each other
            // option carries an environment id as text.
            var environmentList = new Select(new Option("all environments", ""), DB.Environments_GetEnvironments().Select(e => new Option(e.Environment_Name, e.Environment_Id.ToString())));
            var table = BuildTable();

            // The filter key has the same name as the optional EnvironmentId query-string
            // property.
            this.HeadContent.Add(
                new SimpleFilter(table)
                {
                    { "EnvironmentId", environmentList }
                }
            );

            this.MainContent.Add(
                new SimpleAdministrationBanner("Server Roles", new BannerSection("Environment:", environmentList)),
                new ContentContainer(
                    new InfrastructureSyncWarningBox(),
                    table,
                    new ActionButtonContainer(new OpenModalButtonLink(EditServerRolePage.BuildUrl(null), "Create Server Role"))
                    {
                        // Creation stays hidden while infrastructure sync is enabled, even for
                        // users who may manage server roles.
                        Visible = canManage && !BuildMasterConfig.InfrastructureSync.Enabled
                    }
                )
            );
        }

        private Element BuildTable()
        {
            bool canManage = Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ManageServerRoles)
                && !BuildMasterConfig.InfrastructureSync.Enabled;

            using (var db = new DB.Context())
            {
                var environments = db.Environments_GetEnvironments().ToList();
                // Every fetched environment id goes into this set, which each role's environment
                // set is tested against.
                var privilegedEnvironmentIds = environments.Select(e => e.Environment_Id).ToHashSet();

                // Both source lists are loaded before the using block ends, but the query itself
                // is deferred, so its rows are built each time it is enumerated, including by the
                // Any() check below. A role linked to environments {1, 3}, checked against fetched
                // ids {1, 2}, fails IsSubsetOf and is dropped. A role with no environment links
                // has an empty set and is kept.
                var table = from r in db.ServerRoles_SearchServerRoles(this.EnvironmentId).ToList()
                            join re in db.ServerRoles_GetServerRolesEnvironments(this.EnvironmentId).ToList() on r.ServerRole_Id equals re.ServerRole_Id into envs
                            select new { r, envs } into a
                            let envIdSet = a.envs.Select(e => e.Environment_Id).ToHashSet()
                            where envIdSet.IsSubsetOf(privilegedEnvironmentIds)
                            select new { a.r, a.envs } into r
                            select new StyledTableRow(
                                new InlineButtonContainer(new ServerRoleButtonLink(r.r)) { Small = true },
                                new A(ServerOverviewPage.BuildUrl(roleId: r.r.ServerRole_Id), r.r.Servers_Count.ToString()),
                                new InlineButtonContainer(r.envs.Select(e => new EnvironmentButtonLink(e))) { Small = true },
                                new ActionButtonContainer(new SmallDeleteButton { Href = DeleteServerRolePage.BuildUrl(r.r.ServerRole_Id), Visible = canManage })
                            );

                // The placeholder row spans all four columns and is visible only when the filtered
                // query yields no rows.
                return new StyledTable(
                    new StyledTableHeaderRow("Name", "Servers", "Environments", ""),
                    table,
                    new StyledTableRow(new StyledTableCell("There are no server roles that match the specified criteria.") { ColumnSpan = 4 }) { Visible = !table.Any() }
                ) { ID = "tblServerRoles" };
            }
        }
    }
}
