/*
 * Renders a modal page that probes a host for an installed agent and can then register it as a
 * server. The markup holds a progress heading, a success panel, a failure panel and an Add Server
 * button, with the last three hidden at first. A client script is started with their selectors and
 * with data URLs for two AJAX methods. DetectServerConfiguration tries a legacy TCP agent and then
 * a SOAP agent, and reports the type name of the first one that answers. AddServer accepts only
 * one of those type names. It picks a server name not already in use, stores the serialized agent
 * and returns a redirect URL to the new server's details page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.LegacyTcp;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using System.Threading;
using Privobex.Agents;
using Privobex.Serialization;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [ModalPage]
    [PageTitle("Add Server")]
    [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
    [CanonicalUrl("/administration/environments/servers/detect-windows-server")]
    [Tag("servers")]
    internal sealed class AutoDetectServerPage : BuildMasterPage
    {
        /// <summary>
        /// Bound from the query string that BuildUrl produces. It is shown in the progress text and
        /// passed to the script.
        /// </summary>
        [QueryStringArgument]
        public string HostName { get; set; }

        public static string BuildUrl(string hostName)
        {
            return HttpArgumentProvider.BuildUrl<AutoDetectServerPage>(Arg("HostName", hostName));
        }

        protected override void CreateChildControls()
        {
            // Hidden by inline style with a dummy href. Only its selector is given to the script.
            var btnAddServer = new ButtonLink
            {
                ID = "btnAddServer",
                InnerText = "Add Server",
                Style = "display: none;",
                Href = "#"
            };
            var ctlDetecting = new H2(new InfoBlock(string.Format("Detecting server type for {0}...", this.HostName)) { BlockType = InfoBlockType.Progress, Solid = false })
            {
                ID = "ctlDetectingServer"
            };
            var ctlSuccess = new InfoBox(
                InfoBoxType.Success,
                new P(
                    "BuildMaster successfully connected to the remote server. Click the ",
                    new B("Add Server"),
                    " button to confirm adding this server."
                )
            )
            {
                ID = "ctlAddServerSuccess"
            };
            // Appended to the existing Style rather than replacing it, so the box keeps any
            // styling it already had.
            ctlSuccess.Style += " display: none;";
            var ctlFailure = new InfoBox(
                InfoBoxType.Error,
                new P("BuildMaster could not configure this server automatically. If you are sure an agent is installed, you may continue by supplying connection information manually."),
                new ActionButtonContainer(
                    new ButtonLink { InnerText = "Configure Manually", Href = SelectAgentTypePage.BuildUrl() }
                )
            )
            {
                ID = "ctlAddServerFailure"
            };
            ctlFailure.Style += " display: none;";

            this.MainContent.Add(
                new Div(ctlDetecting, ctlSuccess, ctlFailure) { Style = "min-height: 150px" },
                new ActionButtonContainer(
                    btnAddServer,
                    new CloseModalButtonLink()
                )
            );

            this.IncludeClientResource(WebResources.buildmaster.detectserver_js);
            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(
                    w =>
                    {
                        w.Write("BmDetectServer(");
                        // Writes one JSON object as BmDetectServer's argument. Each selector is
                        // built from ClientID so it matches the id actually rendered.
                        Privobex.PrivobexLib.Util.JavaScript.WriteJson(
                            w,
                            new
                            {
                                hostName = this.HostName,
                                detectDataUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<string, object>(DetectServerConfiguration)),
                                addServerDataUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<string, string, object>(AddServer)),
                                detectingSelector = "#" + ctlDetecting.ClientID,
                                successSelector = "#" + ctlSuccess.ClientID,
                                failureSelector = "#" + ctlFailure.ClientID,
                                addServerButtonSelector = "#" + btnAddServer.ClientID
                            }
                        );
                        w.Write(");");
                    }
                )
            );
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
        private static object DetectServerConfiguration(string hostName)
        {
            // Empty or whitespace-only names are rejected before any connection is attempted.
            if (string.IsNullOrWhiteSpace(hostName))
                throw new ArgumentNullException("hostName");

            // Array order is probe order: legacy TCP first, then SOAP.
            var tcpAgents = new BuildMasterAgent[]
            {
                new LegacyTcpAgent { HostName = hostName },
                new SoapAgent { HostName = hostName }
            };

            foreach (var agent in tcpAgents)
            {
                // Returns on the first agent that connects. After each failure it waits one
                // second, so a host with neither agent takes at least two seconds plus both
                // attempts.
                if (TestConnection(agent))
                {
                    return new
                    {
                        success = true,
                        agentType = GetAgentTypeName(agent.GetType())
                    };
                }

                Thread.Sleep(1000);
            }

            return new { success = false };
        }
        private static string GetAgentTypeName(Type type)
        {
            // Produces "Full.Type.Name,AssemblyName" without version details. AddServer matches
            // this exact string with ordinal comparison.
            return type.FullName + "," + type.Assembly.GetName().Name;
        }
        /// <summary>
        /// A connection counts as working only if the agent supplies a file-operations service and
        /// can read its base working directory. The async call is blocked on. Any exception becomes
        /// false, and the using block disposes the probe agent either way.
        /// </summary>
        private static bool TestConnection(BuildMasterAgent agent)
        {
            try
            {
                using (agent)
                {
                    var fileOps = agent.GetService<IFileOperationsExecuter>();
                    fileOps.GetDirectoryInfoAsync(FileOperationsExecuter.GetBaseWorkingDirectory(fileOps)).GetAwaiter().GetResult();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [SecuredTaskRequired(SecuredTask.ManageServerConfiguration)]
        private static object AddServer(string hostName, string agentTypeName)
        {
            string name = hostName;
            // Server names are capped at 50 characters. The agent still gets the full host name.
            if (name.Length > 50)
                name = name.Substring(0, 50);

            // The set compares case-insensitively, so "Build01" collides with "build01".
            var existingServerNames = DB.Servers_GetServers(YNIndicator.Yes)
                .Select(s => s.Server_Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            if (existingServerNames.Contains(name))
            {
                // The suffix is incremented before first use, so the first candidate is "name
                // (2)". Example: if "web" and "web (2)" exist, the result is "web (3)".
                int suffix = 1;
                string shortName = name;
                // Trimming to 45 leaves room for the suffix, e.g. 45 characters plus " (2)" gives
                // 49.
                if (shortName.Length > 45)
                    shortName = shortName.Substring(0, 45);
                do
                {
                    suffix++;
                    name = shortName + " (" + suffix + ")";
                }
                while (existingServerNames.Contains(name));
            }

            // Only the two probed agent types can be created. Any other name, or a differently
            // formatted one, throws.
            var agentType = new[] { typeof(LegacyTcpAgent), typeof(SoapAgent) }
                .FirstOrDefault(t => string.Equals(GetAgentTypeName(t), agentTypeName, StringComparison.Ordinal));
            if (agentType == null)
                throw new ArgumentException("Unsupported agent type.", "agentTypeName");

            // Created dynamically so HostName can be set without a compile-time type.
            dynamic agent = Activator.CreateInstance(agentType);
            agent.HostName = hostName;
            BuildMasterAgent buildMasterAgent = (BuildMasterAgent)agent;

            // A null Server_Id asks for a new record, and the returned id builds the redirect URL.
            int? newId = DB.Servers_CreateOrUpdateServer(
                Server_Id: null,
                Server_Name: name,
                Agent_Configuration: Persistence.SerializeToPersistedObjectXml(buildMasterAgent),
                Active_Indicator: YNIndicator.Yes
            );

            return new { redirect = ServerDetailsPage.BuildUrl(newId.Value) };
        }
    }
}
