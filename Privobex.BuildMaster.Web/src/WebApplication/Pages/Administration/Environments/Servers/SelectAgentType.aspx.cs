/*
 * A modal page that lists the agent types a new server can use. Each entry links to the server
 * editor with that agent type encoded in the URL, so picking one opens the add-server form for it.
 * An information box above the list explains agent hosting and includes an installer download link
 * whose path ends with the running assembly's version.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.Agents.LegacyTcp;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [PageTitle("Select Agent Type")]
    [CanonicalUrl("/administration/environments/servers/select-agent-type")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.Operations_ManageServerSecurity)]
    [Tag("servers")]
    [Tag("agents")]
    internal sealed partial class SelectAgentTypePage : BuildMasterPage
    {
        /// <summary>
        /// Holds only what the pick list shows and links to: a title, a description, and the target
        /// URL.
        /// </summary>
        private struct AgentType
        {
            public string Name;
            public string Description;
            public string Url;
        }

        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<SelectAgentTypePage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new LiteralControl(
                        "BuildMaster communicates with servers using an agent. For Windows-based servers, "
                        + "these agents are hosted on the remote server (<a href=\"http://vendor.example/files/buildmaster/agent-installer/"
                        + typeof(Util).Assembly.GetName().Version.ToString(3) + "\">download Windows Agent</a>). "
                        + "For Linux-based servers, no agent installation is required, as BuildMaster hosts the SSH-based agent."
                    )
                ),
                ItemPickList.Create<AgentType>(this.GetAgentTypes(), a => a.Name, a => a.Description, a => a.Url, null),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Returns a fixed list of two entries. Each URL is built by EditServerPage.BuildUrl(Type),
        /// which puts the type's full name and assembly name into AgentTypeName.
        /// </summary>
        private IEnumerable<AgentType> GetAgentTypes()
        {
            return new[]
            {
                new AgentType
                {
                    // The name is the heading shown for the item in the pick list.
                    Name = "Legacy Agent (Self-hosted)",
                    Description = "An agent running as a Windows Services on a remote server that BuildMaster communicates with using a lightweight binary TCP-based protocol.",
                    Url = EditServerPage.BuildUrl(typeof(LegacyTcpAgent))
                },
                new AgentType
                {
                    Name = "Legacy Agent (IIS-hosted)",
                    Description = "An agent hosted on a remote server's IIS that BuildMaster communicates with using SOAP.",
                    Url = EditServerPage.BuildUrl(typeof(SoapAgent))
                }
            };
        }
    }
}
