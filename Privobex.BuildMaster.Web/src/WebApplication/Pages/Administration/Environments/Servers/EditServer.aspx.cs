/*
 * A modal editor for a single server. Given ServerId, it loads that server into the agent editor.
 * Otherwise it creates a new server of the agent type named in AgentTypeName. Servers whose stored
 * agent configuration starts with an element named after the legacy TCP or SOAP agent type get an
 * extra "Upgrade Agent" button in the editor's button row. A successful save closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents.LegacyTcp;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.BuildMaster.Web.Controls.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [Tag("servers")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Operations_ManageServerSecurity)]
    [CanonicalUrl("/servers/edit-server")]
    [AlternateUrl("/administration/environments/editserver", CopyQueryString = true, RedirectType = RedirectType.MovedPermanently)]
    [ModalPage]
    internal sealed partial class EditServerPage : BuildMasterPage
    {
        public static string BuildUrl(int serverId)
        {
            return BuildBaseUrl<EditServerPage>(Arg("ServerId", serverId));
        }
        public static string BuildUrl(Type agentType)
        {
            // The value has the form "FullName,AssemblyName", for example "A.B.Agent,A.B" for type
            // A.B.Agent in assembly A.B. Type.GetType resolves it back in AgentType.
            return BuildBaseUrl<EditServerPage>(Arg("AgentTypeName", agentType.FullName + "," + agentType.Assembly.GetName().Name));
        }

        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string AgentTypeName { get; set; }

        /// <summary>
        /// Because of throwOnError, a name that cannot be resolved throws instead of yielding null.
        /// It is evaluated only when ServerId is absent.
        /// </summary>
        private Type AgentType => Type.GetType(this.AgentTypeName, throwOnError: true);

        protected override void CreateChildControls()
        {
            this.Title = this.ServerId == null ? "Add New Server" : "Edit Server";

            var editor = new AgentEditorHost();

            // ServerId takes precedence: if both arguments are present, AgentTypeName is never
            // read.
            if (this.ServerId == null)
                editor.Initialize(this.AgentType);
            else
                editor.Initialize(this.ServerId.Value);

            if (this.ServerId != null)
            {
                var server = DB.Servers_GetServer(this.ServerId).Servers.FirstOrDefault();
                // The configuration is matched by its prefix: "<" followed by the agent type's
                // full name. Any other agent type gets no upgrade button.
                if (server != null
                    && (server.Agent_Configuration.StartsWith("<" + typeof(LegacyTcpAgent).FullName) || server.Agent_Configuration.StartsWith("<" + typeof(SoapAgent).FullName)))
                {
                    // This has to run after Initialize, because it searches the editor's direct
                    // child controls. If there is no ActionButtonContainer, the button is simply
                    // not added.
                    var buttons = editor.Controls.OfType<ActionButtonContainer>().FirstOrDefault();
                    if (buttons != null)
                    {
                        buttons.Controls.Add(new LeftAlignedButtonContainer(
                            new ButtonLink(UpgradeLegacyAgentPage.BuildUrl(server?.Server_Id ?? 0), "Upgrade Agent") { Class = "button solid grey" }
                        ));
                    }
                }
            }

            // Passing true to CloseModalWindow happens only after the editor reports a save.
            editor.ExtensionSaved += (s, e) => this.CloseModalWindow(true);

            // The rename warning is built every time but shown only when editing an existing
            // server.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new B("Renaming a server may break plans. "),
                    "Plans targets reference servers by name, so renaming an server without editing your plans may cause errors."
                )
                {
                    Visible = this.ServerId != null
                },
                editor
            );
        }
    }
}
