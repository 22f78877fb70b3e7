using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers
{
    /// <summary>
    /// The servers, or those of one environment or one server role, each linking to its editor.
    /// </summary>
    [CanonicalUrl("/servers")]
    [PageTitle("Servers")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdministrationManageInfrastructure)]
    internal sealed class ServerOverviewPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? RoleId { get; set; }

        public static string BuildUrl(int? environmentId = null, int? roleId = null)
            => HttpArgumentProvider.BuildUrl<ServerOverviewPage>(Arg("EnvironmentId", environmentId), Arg("RoleId", roleId));

        protected override void CreateChildControls()
        {
            var servers = this.EnvironmentId != null
                ? DB.Environments_GetEnvironment(this.EnvironmentId).Servers
                : DB.Servers_GetServers(YNIndicator.Yes);
            if (this.RoleId != null)
            {
                var inRole = DB.ServerRoles_GetServerRoleServers(this.RoleId).Select(s => s.Server_Id).ToHashSet();
                servers = servers.Where(s => inRole.Contains(s.Server_Id)).ToList();
            }

            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    new StyledTable(
                        new StyledTableHeaderRow("Name", "Agent", "Status", "Active"),
                        servers.OrderBy(s => s.Server_Name).Select(
                            s => new StyledTableRow(
                                new ModalHyperLink(CreateOrEditServerPage.BuildUrl(s.Server_Id), s.Server_Name),
                                s.AgentName.Value ?? "",
                                s.ServerStatus_Code ?? "",
                                s.Active_Indicator == YNIndicator.Yes ? "Yes" : "No"
                            )
                        )
                    ),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateOrEditServerPage.BuildUrl(), "Create Server") { RefreshOnClose = true }
                    )
                )
            );
        }
    }
}
