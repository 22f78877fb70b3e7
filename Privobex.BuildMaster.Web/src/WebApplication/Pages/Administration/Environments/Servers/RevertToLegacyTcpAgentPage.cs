/*
 * Builds a modal that reads one server's stored agent configuration and, if it is a TcpAgent,
 * offers to write that agent's LegacyConfiguration back as the server's configuration.
 * CreateChildControls loads the server named by the ServerId query argument. It throws for a
 * missing server or for a group or pool, and shows an error with a close button for any other
 * agent type. Otherwise it renders an info box with Revert and Cancel buttons. The Revert handler
 * uses the server and agent captured when the page was built, then closes the modal after saving.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    /// <summary>
    /// Modal that restores the legacy agent configuration kept in a converted TcpAgent.
    /// </summary>
    [ModalPage(MinimumWidth = 640, MinimumHeight = 450)]
    [PageTitle("Revert to Legacy TCP Agent")]
    [CanonicalUrl("/servers/revert")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAgentsAndExtensions)]
    internal sealed class RevertToLegacyTcpAgentPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The "ServerId" argument name matches the ServerId property that the page reads back from
        /// the query string.
        /// </summary>
        public static string BuildUrl(int serverId)
        {
            return HttpArgumentProvider.BuildUrl<RevertToLegacyTcpAgentPage>(Arg("ServerId", serverId));
        }

        [QueryStringArgument]
        public int ServerId { get; set; }

        protected override void CreateChildControls()
        {
            // FirstOrDefault gives null when no server matches, so the next check throws a
            // readable error instead of an empty-sequence exception.
            var server = DB.Servers_GetServer(this.ServerId).Servers.FirstOrDefault();
            if (server == null)
                throw new System.InvalidOperationException("Server not found");
            // Only single servers have an agent to revert; groups and pools are rejected.
            if (server.ServerType_Code != ServerTypeCodes.Server)
                throw new System.InvalidOperationException("Server is a server group or pool");

            // The as-cast gives null for any non-TcpAgent configuration, which shows an error
            // instead of throwing.
            var agent = Persistence.DeserializeFromPersistedObjectXml(server.Agent_Configuration) as TcpAgent;
            if (agent == null)
            {
                this.MainContent.Add(
                    InfoBox.Error(new P("The specified agent is not a v5.1 TCP agent so it cannot be reverted.")),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
                // Returning here leaves out the Revert and Cancel buttons, so the error view can
                // only be closed.
                return;
            }

            var revert = new PostBackButtonLink("Revert Agent",
                () =>
                {
                    // Writes back the stored LegacyConfiguration XML verbatim and updates the same
                    // server through Server_Id. The current TcpAgent settings are discarded.
                    DB.Servers_CreateOrUpdateServer(
                        server.Server_Name,
                        agent.LegacyConfiguration,
                        server.Active_Indicator,
                        Server_Id: server.Server_Id
                    );

                    // The modal closes only after the update returns; if the update throws, this
                    // line is not reached.
                    this.CloseModalWindow();
                }
            );

            // Cancel closes the modal without changing the server record.
            var cancel = new CloseModalButtonLink { InnerText = "Cancel" };

            this.MainContent.Add(
                InfoBox.Info(
                    new P(
                        "Reverting to a legacy TCP agent will allow BuildMaster to connect to the pre-v5.1 agent. ",
                        "The legacy agent must be installed and running on the remote server."
                    )
                ),
                new ActionButtonContainer(
                    revert,
                    cancel
                )
            );
        }
    }
}
