/*
 * Queues an agent upgrade for servers whose agent configuration is a TCP agent. The page lists
 * those servers by name, preselects any ids passed in ServerIds, and asks for a download URL.
 * Submitting turns the chosen names back into server ids and stores them, with the URL, as a
 * serialized UpgradeAgentExecution in a new manual execution. The modal then closes onto that
 * execution's progress page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Render;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers
{
    [ModalPage]
    [PageTitle("Upgrade Agents")]
    [CanonicalUrl("/administration/environments/servers/upgrade-agents")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ServerManage)]
    internal sealed class UpgradeAgentPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public string ServerIds { get; set; }

        public static string BuildUrl(string serverIds = null)
        {
            return HttpArgumentProvider.BuildUrl<UpgradeAgentPage>(
                Arg("ServerIds", serverIds)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            // IsTcpAgent removes every server whose configuration is not a TCP agent, so those
            // servers can be neither offered nor preselected.
            var servers = (await new BuildMaster.Data.DB.Context(false).Servers_GetServersAsync(null))
                .Where(IsTcpAgent)
                .OrderBy(s => s.Server_Name)
                .ToList();

            var selectedServers = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.ServerIds))
            {
                // ServerIds is a comma-separated id list such as "4,9". Each entry is parsed with
                // int.Parse, which throws on a non-numeric entry, and the ids are looked up among
                // the filtered servers only when AddRange enumerates them.
                var serverIds = this.ServerIds.Split(',').Select(int.Parse);
                var lookup = servers.ToSortedList(s => s.Server_Id, s => s.Server_Name);

                selectedServers.AddRange(serverIds.Select(i => lookup[i]));
            }

            var ctlServers = new TagTextBox(
                servers.Select(s => s.Server_Name),
                selectedServers
            );
            var txtSourceUrl = new SimpleInput
            {
                Required = true,
                Pattern = "^[hH][tT][tT][pP][sS]?://.+$",
                Value = "https://downloads.example/agents/Agent." + typeof(AgentType).Assembly.GetName().Version.ToString(1) + ".zip"
            };

            this.MainContent.Add(
                new SlimFormField("Servers:", ctlServers),
                new SlimFormField("Update url:", txtSourceUrl),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Begin Update",
                        ClickAsync = async () =>
                        {
                            var job = new UpgradeAgentExecution
                            {
                                ServerIds = servers
                                    .Join(ctlServers.SelectedTags, s => s.Server_Name, t => t, (s, t) => s.Server_Id)
                                    .ToArray(),
                                SourceUrl = txtSourceUrl.Value
                            };

                            var id = await new BuildMaster.Data.DB.Context(false).Executions_CreateManualExecutionAsync("Agent Upgrade", Persistence.SerializeToPersistedObjectXml(job), null);

                            this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(id.Value));
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        internal static bool IsTcpAgent(Servers s)
        {
            try
            {
                // A configuration that fails to deserialize counts as not a TCP agent instead of
                // stopping the page.
                return Persistence.DeserializeFromPersistedObjectXml(s.Agent_Configuration) is TcpAgent;
            }
            catch
            {
                return false;
            }
        }
    }
}
