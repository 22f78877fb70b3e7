/*
 * Modal that queues an agent upgrade for chosen servers as a manual execution. Only servers whose
 * agent configuration deserializes to a TCP agent are offered, sorted by name, and the optional
 * ServerIds query value preselects some of them. On submit, the selected names are mapped back to
 * ids and packed with the download URL into a serialized execution. The modal then closes onto
 * that execution's progress page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [CanonicalUrl("/administration/environments/servers/upgrade-agents")]
    [PageTitle("Upgrade Agents")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageInfrastructureServers)]
    [ModalPage]
    internal sealed class UpgradeAgentPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public string ServerIds { get; set; }

        public static string BuildUrl(string serverIds = null) => BuildUrl<UpgradeAgentPage>(Arg("ServerIds", serverIds));

        protected override async Task CreateChildControlsAsync()
        {
            var infoAllServers = await new Context(false).Servers_GetServersAsync();
            // A configuration that throws while deserializing counts as not a TCP agent, so one
            // bad record does not break the list.
            var servers = infoAllServers.Where(s => { try { return Persistence.DeserializeFromPersistedObjectXml(s.Agent_Configuration) is TcpAgent; } catch { return false; } }).OrderBy(s => s.Server_Name).ToList();

            var selectedValues = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.ServerIds))
            {
                // ServerIds is a comma-separated id list such as "4,9". Each id is turned into its
                // server name, because the tag box works by name. A non-numeric entry makes
                // int.Parse throw.
                var selectServerIds = this.ServerIds.Split(',').Select(int.Parse);
                var serverLookup = servers.ToSortedList(s => s.Server_Id, s => s.Server_Name);
                selectedValues.AddRange(selectServerIds.Select(i => serverLookup[i]));
            }

            var ctlServers = new TagTextBox(servers.Select(s => s.Server_Name), selectedValues);

            // The default URL carries only the agent library's major version, because
            // Version.ToString(1) keeps one component; a version of 6.2 gives "Agent.6.zip". The
            // pattern accepts only http or https URLs, with the scheme letters in any case.
            var txtSourceUrl = new SimpleInput
            {
                Required = true,
                Pattern = "^[hH][tT][tT][pP][sS]?://.+$",
                Value = "https://cdn.example/downloads/agent/Agent." + typeof(AgentType).Assembly.GetName().Version.ToString(1) + ".zip"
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
                            // The join maps each selected name back to every listed server with
                            // that name, so the ids follow the server list's name order.
                            var execution = new UpgradeAgentExecution
                            {
                                ServerIds = (from s in servers join t in ctlServers.SelectedTags on s.Server_Name equals t select s.Server_Id).ToArray(),
                                SourceUrl = txtSourceUrl.Value
                            };

                            int execution_Id = (await new Context(false).Executions_CreateManualExecutionAsync("Agent Upgrade", Persistence.SerializeToPersistedObjectXml(execution))).Value;
                            this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(execution_Id, null));
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
