/*
 * Shows a modal for a server whose stored agent configuration is a legacy TCP or SOAP agent, and
 * offers two ways to move it to the newer TCP agent. The server row is loaded by the ServerId
 * query argument and its agent XML is deserialized; any other agent type gets an error box and a
 * close button. "Convert Only" rewrites the server's agent configuration in place and returns to
 * the server edit page. "Install New Agent" queues a manual execution that does the install and
 * then shows its progress. Both button handlers close over the server and agent objects read while
 * building the page.
 */
using System.Linq;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using System;
using Privobex.BuildMaster.Extensibility.Agents.LegacyTcp;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using ExecutionInProgressPage = Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionInProgressPage;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAgentsAndExtensions)]
    [CanonicalUrl("/administration/environments/servers/upgrade-legacy-agent")]
    internal sealed class UpgradeLegacyAgentPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Bound from the query string; BuildUrl writes the same "ServerId" key, so the two names
        /// must stay in step.
        /// </summary>
        [QueryStringArgument]
        public int ServerId { get; set; }

        public static string BuildUrl(int serverId)
        {
            return HttpArgumentProvider.BuildUrl<UpgradeLegacyAgentPage>(Arg("ServerId", serverId));
        }

        protected override void CreateChildControls()
        {
            // First throws when no server row has this id, so a stale or hand-edited URL fails
            // here before any controls are added.
            var server = DB.Servers_GetServer(this.ServerId).Servers.First();
            this.Title = "Upgrade Agent on " + server.Server_Name;

            // The cast to BuildMasterAgent throws if the persisted XML holds some other type; the
            // as-casts below then narrow it to the two legacy kinds.
            var agent = (BuildMasterAgent)Persistence.DeserializeFromPersistedObjectXml(server.Agent_Configuration);

            var legacyTcp = agent as LegacyTcpAgent;
            var legacySoap = agent as SoapAgent;
            if (legacyTcp == null && legacySoap == null)
            {
                this.MainContent.Add(
                    InfoBox.Error("This agent type cannot be automatically upgraded. Only a legacy agent can be upgraded."),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
                return;
            }

            var convert = new PostBackButtonLink("Convert Only",
                () =>
                {
                    // Only HostName is read from the legacy agent, and both branches use the same
                    // fixed port 46336, so no other legacy setting reaches the new endpoint.
                    var endpoint = legacyTcp != null
                        ? new AgentEndpoint(legacyTcp.HostName, 46336)
                        : new AgentEndpoint(legacySoap.HostName, 46336);

                    // The original XML is kept in LegacyConfiguration, so the server's previous
                    // agent settings are stored inside the new agent rather than dropped.
                    var otterAgent = new TcpAgent
                    {
                        HostName = endpoint.HostName,
                        Port = endpoint.Port,
                        LegacyConfiguration = server.Agent_Configuration
                    };
                    // Name, active flag and Server_Id are passed back unchanged, so the only
                    // difference written for this server is the serialized TcpAgent.
                    DB.Servers_CreateOrUpdateServer(server.Server_Name, Persistence.SerializeToPersistedObjectXml(otterAgent), server.Active_Indicator, Server_Id: server.Server_Id);

                    this.RedirectAndCompleteRequest(CreateOrEditServerPage.BuildUrl(this.ServerId));
                }
            );

            var installNew = new PostBackButtonLink("Install New Agent",
                () =>
                {
                    var execution = new UpgradeLegacyAgentExecution
                    {
                        ServerName = server.Server_Name
                    };

                    // The execution payload carries just the server name; Value throws if the data
                    // layer returns no id, before the modal is closed.
                    var executionId = DB.Executions_CreateManualExecution("Upgrade Legacy Agent", Persistence.SerializeToPersistedObjectXml(execution)).Value;
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                }
            );

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("If you continue, BuildMaster will attempt to install the new agent on this server by issuing commands to the existing legacy agent, then update the server configuration in BuildMaster to use the new agent."),
                    new P("If the legacy agent does not have administrative privileges on the remote server, then this operation will fail. Also note that this will install the new agent using the default installation options (including running with administrative privileges). Further customization will require the agent to be installed by running the agent installer manually."),
                    new P("If the new agent is already installed on the remote server (either from existing conversions within BuildMaster or has the Otter agent already installed), or you plan to install it later, select \"Convert Only\"."),
                    new P("The existing agent will remain installed and running, and once the agent is converted, you may revert to the current agent type if there are any problems during or after the upgrade.")
                ),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(convert),
                    installNew,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
