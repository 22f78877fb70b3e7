/*
 * Shows a pop-up page of fixed instructions for installing an SSH-based agent. The constructor
 * sets the title, which CreateChildControls then reuses as the page heading. The content includes
 * a link to the EditServer route that passes a preset agentType value. BuildUrl gives other code
 * this page's URL through the shared generic helper. The attributes pair the old .aspx path with a
 * canonical route and mark the redirect as temporary.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.ClientResources;
using System.Web;
using System.Web.UI;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [AlternateUrl("/Administration/Environments/AgentInstructionsLinux.aspx", RedirectType = RedirectType.Temporary)]
    [CanonicalUrl("/administration/environments/agent-instructions-linux")]
    [Tag("agents")]
    internal sealed class AgentInstructionsLinux : LegacyPopUpPageBase
    {
        public AgentInstructionsLinux()
        {
            // This is set in the constructor so that CreateChildControls can read it back for the
            // PageHeading.
            this.Title = "SSH-based (Linux, etc) Agent Installation";
        }

        /// <summary>
        /// This delegates to BuildBaseUrl with this page's type, so no path string is repeated
        /// here.
        /// </summary>
        public static string BuildUrl()
        {
            return BuildBaseUrl<AgentInstructionsLinux>();
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// ServersEdit is the only task this page declares.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ServersEdit };
            }
        }

        protected override void CreateChildControls()
        {
            // The agentType value is a type name followed by an assembly name, separated by a
            // comma. UrlEncode turns that comma into %2c, which keeps the whole value intact
            // inside the EditServer query string.
            MainContent.Add(
                new PageHeading { Title = this.Title },

                new P("SSH-based agents communicates with a remote server via an SSH-tunnel, requiring no additional components to be installed on the remote server (only a valid SSH connection is required)."),
                new H3("SSH-based Agent Prerequisites"),
                new Ul(new Li { InnerText = "An SSH server with accessible port" },
                       new Li { InnerText = "SFTP enabled on the remote server" }),
                new H3("Adding the Server to BuildMaster"),
                new Ul(
                    new Li
                    {
                        Controls =
                        {
                            new A("Add the server to BuildMaster") { Href = WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode("Privobex.BuildMasterExtensions.Linux.Agents.SshAgent,Linux")) },
                            new LiteralControl(" to configure the SSH connection settings")
                        }
                    },
                    new Li { InnerText = "If BuildMaster cannot access the server, verify that a firewall is not blocking the specified port" }
                )
            );
        }
    }
}
