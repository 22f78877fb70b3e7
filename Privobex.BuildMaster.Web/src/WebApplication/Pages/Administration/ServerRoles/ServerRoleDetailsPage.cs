/*
 * Shows a read-only summary of one server role: name, a server count and an environment count.
 * Each count links to the matching overview page filtered to this role. The role's variable
 * summary is shown beside the table. The role comes from the inherited ServerRole property, and
 * the page throws if it is missing. Editing opens the edit modal, and the edit link is hidden
 * while infrastructure sync is enabled.
 */
using System;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;

using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles
{
    [CanonicalUrl("/administration/server-roles/details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageResources)]
    internal sealed class ServerRoleDetailsPage : ServerRolePageBase
    {
        public static string BuildUrl(int serverRoleId)
        {
            return HttpArgumentProvider.BuildUrl<ServerRoleDetailsPage>(Arg(nameof(ServerRoleId), serverRoleId));
        }

        protected override void CreateChildControls()
        {
            var role = this.ServerRole;
            if (role == null)
                throw new ArgumentException($"Server role (ID={ServerRoleId}) does not exist.");
            this.Title = role.ServerRole_Name + " Server Role";
            
            // The edit link is visible only when infrastructure sync is disabled. The warning box
            // below covers the synced case.
            var containerHeading = new TitledContainerHeading("Details", new ModalHyperLink(EditServerRolePage.BuildUrl(role.ServerRole_Id), "edit") { Visible = !BuildMasterConfig.InfrastructureSync.Enabled });
            var container = new TitledContainer(
                containerHeading,
                new StyledTable
                (
                    new StyledTableRow("Name:", role.ServerRole_Name),
                    new StyledTableRow("Servers:", new A(role.Servers_Count) { Href = ServerOverviewPage.BuildUrl(roleId: role.ServerRole_Id) }),
                    new StyledTableRow("Environments:", new A(role.Environments_Count) { Href = EnvironmentOverviewPage.BuildUrl(role.ServerRole_Id) })
                )
            );
            // Gives the variable summary and its wrapper fixed ids, because IsIdRequired makes the
            // div render its id.
            var vars = new Div(new VariableSummary(serverRoleId: role.ServerRole_Id) { ID = "role-vars" }) { IsIdRequired = true };

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Server Roles", ServerRolesOverviewPage.BuildUrl() },
                    role.ServerRole_Name
                },
                new ContentContainer(
                    new InfrastructureSyncWarningBox(),
                    new TwoColumnContainer(container, vars)
                )
            );
        }
    }
}
