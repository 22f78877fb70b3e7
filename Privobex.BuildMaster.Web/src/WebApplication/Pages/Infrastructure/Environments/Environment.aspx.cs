/*
 * Renders the detail page for one environment: its associated servers, its variables, the action
 * buttons and its descendant environments. CreateChildControls loads the environment together with
 * its servers in one query and builds the whole page from that result. It also builds an
 * environment tree to decide whether to offer a "show inactive" toggle. Edit actions appear only
 * when the user holds EnvironmentEdit and infrastructure sync is off. Which of delete, undelete
 * and purge is shown depends on whether the environment is active. Undelete runs through a static
 * Ajax method that checks privileges again on its own.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Environments;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Newtonsoft.Json;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.BuildMaster.Extensibility.Agents.Local;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments
{
    using Outputs = Privobex.BuildMaster.Data.DB.Outputs;

    [CanonicalUrl("/administration/environments/environment")]
    internal sealed class EnvironmentPage : BuildMasterSimplePage, ISecuredByEnvironment
    {
        /// <summary>
        /// A null value means the query string carried no IncludeInactive; the toggle link and the
        /// descendant table both treat null as false.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool? IncludeInactive { get; set; }

        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        int? ISecuredByEnvironment.EnvironmentId => this.EnvironmentId;

        public static string BuildUrl(int environmentId, bool? includeInactive = null)
        {
            return HttpArgumentProvider.BuildUrl<EnvironmentPage>(
                Arg(nameof(EnvironmentId), environmentId),
                Arg(nameof(IncludeInactive), includeInactive)
            );
        }

        protected override void CreateChildControls()
        {
            // Checked once here and reused for both the server "edit" link and the action button
            // container.
            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EnvironmentEdit);

            var data = DB.Environments_GetEnvironment(this.EnvironmentId);

            var environment = data.Environments_Extended.FirstOrDefault();

            // An unknown ID ends the request with an exception instead of rendering an empty page.
            if (environment == null)
                throw new ArgumentException("Invalid environment ID.");

            this.Title = environment.Environment_Name + " Environment";

            var ctlServerData = new StyledTable();

            // Each server gets one row: an icon, a non-breaking space, and a link to that server's
            // detail page.
            foreach (var server in data.Servers)
            {
                ctlServerData.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new Img(GetServerIconUrl(server)) { Style = "width: 16px; height: 16px;" },
                            new LiteralControl("&nbsp;"),
                            new A(ServerDetailsPage.BuildUrl(server.Server_Id), server.Server_Name)
                        )
                    )
                );
            }

            // Looks up this environment's node so HasInactiveChildren can walk its descendants.
            var envNode = EnvironmentTree.Create(true).TryGetNode(environment);

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Environments", EnvironmentOverviewPage.BuildUrl() },
                    environment.Environment_Name
                },
                new ContentContainer(
                    new InfrastructureSyncWarningBox(),
                    new TwoColumnContainer(
                        new TitledContainer(
                            new TitledContainerHeading(
                                "Associated Servers",
                                 new ModalHyperLink(EnvironmentServersPage.BuildUrl(this.EnvironmentId), "edit")
                                 {
                                     Visible = canEdit && !BuildMasterConfig.InfrastructureSync.Enabled
                                 }
                            ),
                            ctlServerData,  
                            new P("There are no servers associated with this environment.") { Visible = data.Servers.Count == 0 }
                        ),
                        new Div(
                            new VariableSummary(environment.Environment_Id)
                        )
                    ),            
                    new ActionButtonContainer(
                        new OpenModalButtonLink { Href = CreateOrEditEnvironmentPage.BuildUrl(this.EnvironmentId), InnerText = "Edit Environment" },
                        new OpenModalButtonLink { Href = DeleteEnvironmentPage.BuildUrl(this.EnvironmentId), InnerText = "Delete Environment", ModalHeight = 300, Visible = (bool)environment.Active_Indicator, Class = "button solid red" },
                        new ActionButtonLink { ActionHandler = ActionHandlerDirective.Create<int>(UndeleteEnvironment, this.EnvironmentId), RefreshOnClose = true, InnerText = "Undelete Environment", Visible = (bool)!environment.Active_Indicator  },
                        new OpenModalButtonLink { Href = DeleteEnvironmentPage.BuildUrl(this.EnvironmentId, (true)), RefreshOnClose = true, InnerText = "Purge Environment", ModalHeight = 300, Visible = (bool)!environment.Active_Indicator, Class = "button solid red" }
                    )
                    {
                        // Hides every environment action together; within the container, Delete
                        // shows only for an active environment, while Undelete and Purge show only
                        // for an inactive one.
                        Visible = canEdit && !BuildMasterConfig.InfrastructureSync.Enabled
                    },
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Descendant Environments",
                            new A(
                                BuildUrl(this.EnvironmentId, !(this.IncludeInactive ?? false)),
                                this.IncludeInactive == true ? "hide inactive" : "show inactive")
                            {
                                // Shown only for an active environment that has at least one
                                // inactive descendant. An inactive environment always lists its
                                // inactive children, so it needs no toggle.
                                Visible = (environment.Active_Indicator == YNIndicator.Yes && this.HasInactiveChildren(envNode))
                                // Hide the show inactive button if all children are active.
                            }
                        ),
                        new DescendantEnvironmentsTable(environment, environment.Active_Indicator == YNIndicator.No || (this.IncludeInactive ?? false))
                    )
                )
            );
        }
        /// <summary>
        /// Returns true as soon as any node in the subtree, starting with the given node, is
        /// inactive. The search is depth-first through Any, so it stops at the first hit.
        /// </summary>
        private bool HasInactiveChildren(EnvironmentTreeNode environmentNode)
        {
            if (environmentNode.Environment.Active_Indicator == YNIndicator.No) return true;
            // A node whose Children is null counts as having no inactive descendants.
            return environmentNode.Children?.Any(c => this.HasInactiveChildren(c)) ?? false;
        }

        /// <summary>
        /// Static and reachable as an Ajax call apart from page rendering, so it checks
        /// EnvironmentEdit itself before it changes data.
        /// </summary>
        [AjaxMethod]
        private static void UndeleteEnvironment(int environmentId)
        {
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.EnvironmentEdit);
            DB.Environments_UndeleteEnvironment(environmentId);
        }
        /// <summary>
        /// Picks the primary-server icon when the server's stored agent configuration deserializes
        /// to a LocalAgent. Otherwise it picks the generic icon.
        /// </summary>
        private static string GetServerIconUrl(Privobex.BuildMaster.Data.Tables.Servers server)
        {
            try
            {
                // Any failure while deserializing is swallowed, so a bad configuration still
                // renders the generic icon instead of breaking the page.
                var agentConfig = Persistence.DeserializeFromPersistedObjectXml(server.Agent_Configuration);
                if (agentConfig is LocalAgent)
                {
                    return "/Resources/Images/Icons/primaryservericon.svg";
                }
            }
            catch
            {
                // ignore
            }
            return "/Resources/Images/Icons/servericon.svg";
        }
    }
}
