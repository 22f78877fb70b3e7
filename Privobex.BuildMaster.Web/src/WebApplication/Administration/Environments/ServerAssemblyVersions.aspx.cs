/*
 * Shows, in a pop-up, which core and extension assemblies a server's hosted agent has loaded, with
 * their versions. The page builds an agent for the serverId in the query string and asks it for
 * its hosted-agent info. It then fills two tables with one name-and-version row per assembly. If
 * the agent call throws, an error box and a close link replace the tables.
 */
using System;
using System.Linq;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Agents;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Code;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using System.Reflection;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers")]
    [Tag("agents")]
    internal sealed class ServerAssemblyVersions : LegacyPopUpPageBase
    {
        private int ServerId
        {
            get { return this.parseQueryStringId("serverId", true); }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuildMasterTasks.ManageAgents }; }
        }

        protected override void CreateChildControls()
        {
            // The as cast yields null when the created agent does not implement IHostedAgent, and
            // the next check turns that into an exception carrying the server id.
            var agent = Util.Agents.CreateAgentFromId(this.ServerId) as IHostedAgent;
            if (agent == null)
                throw new InvalidOperationException(string.Format("Agent {0} is not an IHostedAgent.", this.ServerId));

            // First throws if the procedure returns no server rows, so an unknown id fails here.
            var server = StoredProcs.Environments_GetServer(ServerId).Execute().Servers.First();

            this.Title = "Assembly Versions for " + server.Server_Name;

            IHostedAgentInfo info;
            try
            {
                // This call talks to the agent, so it is wrapped to catch any communication
                // failure.
                info = agent.GetHostedAgentInfo(HostedAgentContext.Instance);
            }
            catch (Exception ex)
            {
                this.MainContent.Add(
                    new InfoBox(InfoBox.InfoBoxTypes.Error, new P("There was an error communicating with the agent: " + ex.Message)),
                    new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
                );
                // Returning here skips building the tables, because info was never assigned.
                return;
            }

            var ext = CreateTable("Loaded Extensions");
            foreach (var e in info.ExtensionAssemblies)
                ext.AddRow().AddCell(e.Name).AddCell(e.Version.ToString());

            var core = CreateTable("Core Assembly Versions");
            foreach (var c in info.CoreAssemblies)
                core.AddRow().AddCell(c.Name).AddCell(c.Version.ToString());

            this.MainContent.Add(
                new PageHeading { Description = "The following is a list of all the core assemblies and extension assemblies that are loaded on the agent." },
                ext,
                core,
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
            );
        }

        /// <summary>
        /// Each table starts with one header cell whose column span is set to 2, so the title
        /// stretches across both the name and the version columns of the rows added later.
        /// </summary>
        private static BuildMasterStyledTable CreateTable(string title)
        {
            return (BuildMasterStyledTable)new BuildMasterStyledTable().AddHeaderRow().AddHeaderCell(title).ColSpanLastCell(2);

        }
    }
}
