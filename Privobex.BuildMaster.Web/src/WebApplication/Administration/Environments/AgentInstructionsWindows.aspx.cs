/*
 * Shows a popup page of fixed HTML instructions for installing the Windows agent. The page fills
 * in three links: the agent installer download and two links to the server editor. Those two
 * editor links differ only in their agentType query value, which names either SoapAgent (the
 * IIS-hosted agent) or TcpAgent (the self-hosted agent). The page declares ServersEdit as the task
 * it performs.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.ClientResources;
using System.Web;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("agents")]
    internal sealed class AgentInstructionsWindows : LegacyPopUpPageBase
    {
        /// <summary>
        /// Composite format string: {0} is the installer download URL, {1} the IIS-hosted agent
        /// link and {2} the self-hosted agent link. The HTML is emitted unencoded.
        /// </summary>
        private const string Instructions =
@"
<h3>Windows Agent Prerequisites</h3>
<ul>
    <li>Windows XP/2003/2008/Vista/7</li>
    <li>.NET Framework 2.0</li>
    <li>Port accessible from the BuildMaster server via HTTP/HTTPS</li>
</ul>
<h3>Installation Instructions</h3>
<ol>
    <li><a href=""{0}"">Download the Agent Installer</a> on the remote server.</li>
    <li>Run the installer on the remote server with a user account with local administrator privileges.</li>
    <li>Complete the Agent Installation wizard.</li>
</ol>
<h3>Adding the Server to BuildMaster</h3>
<ul>
    <li>
        Add the appropriate server to BuildMaster using its name/address and port configured in the installer.
        <ul>
            <li><a href=""{1}"">Add server for IIS-hosted agent</a></li>
            <li><a href=""{2}"">Add server for self-hosted agent</a></li>
        </ul>
    </li>
    <li>If BuildMaster cannot access the server, verify that a firewall is not blocking the specified port.</li>
</ul>
";
        
        public AgentInstructionsWindows()
        {
            // The same title is shown in the PageHeading added at the top of the content.
            this.Title = "Windows Agent Installation";
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        /// <summary>
        /// Like the SSH instructions, this page is restricted to users who can edit servers.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ServersEdit };
            }
        }

        /// <summary>
        /// Each agentType value is the type's full name, a comma and its assembly's simple name,
        /// URL-encoded so it survives in the query string; for example, type Ns.T in assembly A
        /// becomes Ns.T,A, which is sent as Ns.T%2cA. The formatted HTML goes into a
        /// LiteralControl, so it renders as markup.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The order of arguments must match the {0}, {1} and {2} placeholders in Instructions.
            MainContent.Add(
                new PageHeading { Title = this.Title },
                new LiteralControl(
                    string.Format(
                        Instructions,
                        DownloadAgent.BuildUrl(),
                        WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode(typeof(Privobex.BuildMaster.Extensibility.Agents.Soap.SoapAgent).FullName + "," + typeof(Privobex.BuildMaster.Extensibility.Agents.Soap.SoapAgent).Assembly.GetName().Name)),
                        WUtil.RoutedUrl<EditServer>("agentType=" + HttpUtility.UrlEncode(typeof(Privobex.BuildMaster.Extensibility.Agents.TcpAgent).FullName + "," + typeof(Privobex.BuildMaster.Extensibility.Agents.TcpAgent).Assembly.GetName().Name))
                    )
                )
            );
        }
    }
}
