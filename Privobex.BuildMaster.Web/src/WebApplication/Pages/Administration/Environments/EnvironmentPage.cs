/*
 * Detail view of one environment: its associated servers, its variables, its descendant
 * environments and the admin actions. The query-string id is checked against the database before
 * anything is built. Each server row links to that server's details page, with an icon picked by
 * agent type. The servers edit link and the rename, delete and undelete buttons show only to users
 * who can manage environments, and only while infrastructure sync is off. Undelete runs through an
 * Ajax method that checks the privilege itself, because this page carries no task requirement of
 * its own.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Serialization;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments
{
    [CanonicalUrl("/administration/environments/environment")]
    internal sealed class EnvironmentPage : BuildMasterSimplePage, ISecuredByEnvironment
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        int? ISecuredByEnvironment.EnvironmentId => EnvironmentId;

        public static string BuildUrl(int environmentId) => BuildUrl<EnvironmentPage>(Arg("EnvironmentId", environmentId));

        protected override void CreateChildControls()
        {
            // Computed once and reused for both the servers edit link and the action button row.
            bool admin = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageEnvironments);

            var info = DB.Environments_GetEnvironment(this.EnvironmentId);
            var environment = info.Environments_Extended.FirstOrDefault();
            // An unknown id yields no row, and the exception stops the page instead of rendering
            // with a null environment.
            if (environment == null)
                throw new ArgumentException("Invalid environment ID.");

            this.Title = environment.Environment_Name + " Environment";

            var servers = new StyledTable();

            foreach (var server in info.Servers)
            {
                servers.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new Img(GetServerIconUrl(server)) { Style = "width: 16px; height: 16px;" },
                            new System.Web.UI.LiteralControl("&nbsp;"),
                            new A(ServerDetailsPage.BuildUrl(server.Server_Id), server.Server_Name)
                        )
                    )
                );
            }

            // Delete shows for an active environment and undelete for an inactive one, so exactly
            // one of the two appears in the action row.
            this.MainContent.Add(
                new BreadcrumbBanner()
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
                                    Visible = admin && !BuildMasterConfig.InfrastructureSync.Enabled
                                }
                            ),
                            servers,
                            new P("There are no servers associated with this environment.")
                            {
                                Visible = info.Servers.Count == 0
                            }
                        ),
                        new Div(new VariableSummary(environment.Environment_Id))
                    ),
                    new ActionButtonContainer
                    (
                        new OpenModalButtonLink
                        {
                            Href = EditEnvironmentPage.BuildUrl(this.EnvironmentId),
                            InnerText = "Rename Environment"
                        },
                        new OpenModalButtonLink
                        {
                            Href = DeleteEnvironmentPage.BuildUrl(this.EnvironmentId),
                            InnerText = "Delete Environment",
                            ModalHeight = 300,
                            Visible = (bool)environment.Active_Indicator,
                            Class = "button solid red"
                        },
                        new ActionButtonLink
                        {
                            ActionHandler = ActionHandlerDirective.Create(UndeleteEnvironment, this.EnvironmentId),
                            RefreshOnClose = true,
                            InnerText = "Undelete Environment",
                            Visible = (bool)!environment.Active_Indicator
                        }
                    )
                    {
                        // Same rule as the servers edit link: no changes from this page unless the
                        // user is an admin and infrastructure sync is off.
                        Visible = admin && !BuildMasterConfig.InfrastructureSync.Enabled
                    },
                    new TitledContainer(
                        "Descendant Environments",
                        new DescendantEnvironmentsTable(environment)
                    )
                )
            );
        }


        /// <summary>
        /// Called by the undelete button through ActionHandlerDirective with the page's environment
        /// id. RefreshOnClose reloads the page afterwards, so the button row reflects the new
        /// state.
        /// </summary>
        [AjaxMethod]
        private static void UndeleteEnvironment(int environmentId)
        {
            // The check comes before the undelete, so a caller without the task changes no data.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageEnvironments);
            DB.Environments_UndeleteEnvironment(environmentId);
        }
        /// <summary>
        /// Returns the primary icon only when the server's stored agent configuration deserializes
        /// to a local agent. Every other agent type, and any configuration that fails to
        /// deserialize, gets the generic server icon.
        /// </summary>
        private static string GetServerIconUrl(Tables.Servers server)
        {
            try
            {
                if (Persistence.DeserializeFromPersistedObjectXml(server.Agent_Configuration) is Extensibility.Agents.Local.LocalAgent)
                    return "/Resources/Images/Icons/primaryservericon.svg";
            }
            catch
            {
            }

            return "/Resources/Images/Icons/servericon.svg";
        }
    }
}
