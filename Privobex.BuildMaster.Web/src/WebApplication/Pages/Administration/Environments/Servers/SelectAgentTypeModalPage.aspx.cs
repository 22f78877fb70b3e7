/*
 * Shows a modal pick list where the user chooses which kind of agent a new server will use. Three
 * built-in agents, TCP, SOAP and SSH, are listed first. After them come extension components
 * marked with AgentPropertiesAttribute, except the built-in types and the local agent, which never
 * appear. Every item links to the EditServer page with an agentType argument holding the
 * URL-encoded type full name and assembly name joined by a comma.
 */
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Administration.Environments;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    /// <summary>
    /// Only users with the ManageAgents task may open this modal.
    /// </summary>
    [CanonicalUrl("/administration/environments/servers/select-agent-type")]
    [SecuredTaskRequired(SecuredTask.ManageAgents)]
    [ModalPage]
    [Tag("servers"), Tag("agents")]
    internal sealed class SelectAgentTypeModalPage : CanonicalPageBase
    {
        public SelectAgentTypeModalPage()
        {
            this.Title = "Select Agent Type";
        }

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// No arguments are needed, because the list is the same for every server.
        /// </summary>
        public static string BuildUrl()
        {
            return BuildBaseUrl<SelectAgentTypeModalPage>();
        }

        protected override void CreateChildControls()
        {
            // The introductory text links to the Windows agent instructions page. The filter
            // against the built-in types keeps them from being listed twice, and it also hides the
            // local agent entirely. Extension names and descriptions are used as given, and the
            // close button comes last.
            this.MainContent.Add(
                new Div { Class = "subH1", InnerHtml = "BuildMaster communicates with servers using an agent. For Windows-based servers, these agents are hosted on the remote server (<a href=\"" + WUtil.RoutedUrl<AgentInstructionsWindows>() + "\">download Windows Agent</a>). For Linux-based servers, no agent installation is required, as BuildMaster hosts the SSH-based agent." },
                new ItemPickList<AgentType>
                {
                    GetItemTitle = (v) => v.Name,
                    GetItemDescription = (v) => v.Description,
                    GetItemNavigateUrl = (v) => v.Url,
                    ItemCollectionSource =
                        new[] 
						{ 
							new AgentType { Name = "Self-hosted (TCP) Agent", Description = "An agent running as a Windows Services on a remote server that BuildMaster communicates with using a lightweight binary TCP-based protocol.", Url = WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode(typeof(Privobex.BuildMaster.Extensibility.Agents.Tcp.TcpAgent).FullName + "," + typeof(Privobex.BuildMaster.Extensibility.Agents.Tcp.TcpAgent).Assembly.GetName().Name)) },
							new AgentType { Name = "IIS-hosted (SOAP) Agent", Description = "An agent hosted on a remote server's IIS that BuildMaster communicates with using SOAP.", Url = WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode(typeof(Privobex.BuildMaster.Extensibility.Agents.Soap.SoapAgent).FullName + "," + typeof(Privobex.BuildMaster.Extensibility.Agents.Soap.SoapAgent).Assembly.GetName().Name)) },
							new AgentType { Name = "SSH-based (Linux, etc) Agent", Description = "An agent that communicates with a remote server via an SSH-tunnel.", Url = WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode(typeof(Privobex.BuildMaster.Extensibility.Agents.Ssh.SshAgent).FullName + "," + typeof(Privobex.BuildMaster.Extensibility.Agents.Ssh.SshAgent).Assembly.GetName().Name))},
                        }.Concat
						(ExtensionsManager.GetComponentsByProperties<AgentPropertiesAttribute>()
							.Where(cp => cp.ComponentType != typeof(Privobex.BuildMaster.Extensibility.Agents.Soap.SoapAgent) && cp.ComponentType != typeof(Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent) && cp.ComponentType != typeof(Privobex.BuildMaster.Extensibility.Agents.Tcp.TcpAgent) && cp.ComponentType != typeof(Privobex.BuildMaster.Extensibility.Agents.Ssh.SshAgent))
							.Select(cp => new AgentType { Name = cp.Name, Description = cp.Description, Url = WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode(cp.ComponentType.FullName + "," + cp.ComponentType.Assembly.GetName().Name)) })
						)
				},
                new ActionButtonContainer(new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()) 
            );
        }

        /// <summary>
        /// Plain holder for one pick-list entry. The pick list reads its fields only through the
        /// title, description and URL lambdas.
        /// </summary>
        private struct AgentType
        {
            public string Name;
            public string Description;
            /// <summary>
            /// Routed EditServer URL; its agentType value is the encoded "FullName,AssemblyName" of
            /// the agent type.
            /// </summary>
            public string Url;
        }
    }
}
