/*
 * Popup that lets an environment's server membership be toggled one server at a time. The
 * environment is loaded as a data set whose Servers table gives the current membership. Every
 * server row from Environments_GetServers is shown with an icon and an auto-posting checkbox. Each
 * checkbox's CheckedChanged handler writes its own add or remove straight to the database, so
 * there is no batch save, and the close link refreshes the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.ClientResources;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Web;
using static Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers"), Tag("environments")]
    internal sealed class EnvironmentServers : LegacyPopUpPageBase
    {
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq152; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageEnvironments }; }
        }
        protected override int EnvironmentId => this.parseQueryStringId("environmentId", true);

        protected override void CreateChildControls()
        {
            var ds = StoredProcs
                .Environments_GetEnvironment(this.EnvironmentId)
                .ExecuteDataSet("Environments", "Servers");

            // An unknown id returns no Environments rows, and this check stops it before Rows[0]
            // is read.
            if (ds.Tables["Environments"].Rows.Count == 0)
                throw new InvalidOperationException("Environment not found");

            DataRow environment = ds.Tables["Environments"].Rows[0];
            DataTable serverTable = ds.Tables["Servers"];

            if (environment == null)
                throw new ArgumentException("environmentId");

            this.Title = "Servers in " + environment["Environment_Name"].ToString();

            Button btnApply = new Button
            {
                CssClass = "button",
                Text = "Save"
            };
            btnApply.Click += (s, e) => this.CloseWindow(true);

            var serverList = new BuildMasterStyledTable();

            foreach (DataRow serverRow in StoredProcs.Environments_GetServers(YN.Yes).ExecuteDataTable().Rows)
            {
                Privobex.Extensibility.Agents.Agent agent = null;
                // Only rows whose ServerGroup_Indicator is No get an agent. A null agent therefore
                // marks a server group, both for the icon and for the pre-check.
                if (YN.No.Equals(serverRow["ServerGroup_Indicator"]))
                    agent = Util.Agents.CreateAgentFromId((int)serverRow["Server_Id"]);

                // Pre-checked when the agent is a LocalAgent, or when the environment's Servers
                // table holds a row with the same id, using a filter such as "Server_Id=7".
                var chkServer = new CheckBox
                {
                    Text = serverRow["Server_Name"].ToString(),
                    Enabled = true,
                    Checked = ((agent is LocalAgent) || (serverTable.Select(string.Format("{0}={1}", "Server_Id", serverRow["Server_Id"])).Length > 0)),
                    AutoPostBack = true
                };
                // Runs on the postback that AutoPostBack triggers and sends one AddOrRemoveServer
                // call for this row, using the checkbox's state after the post.
                chkServer.CheckedChanged += (s, e) =>
                {
                    StoredProcs.Environments_AddOrRemoveServer(
                        Server_Id: (int)serverRow["Server_Id"],
                        Environment_Id: this.EnvironmentId,
                        AddRemove_Indicator: chkServer.Checked ? AddOrRemove.Add : AddOrRemove.Remove
                    ).ExecuteNonQuery();
                };

                // A null agent gives the group icon, a LocalAgent gives the primary-server icon,
                // and any other agent gives the plain server icon.
                serverList.AddRow().AddCell(
                    new Image
                    {
                        Width = 16,
                        Height = 16,
                        ImageUrl = (agent == null) ? "/Resources/Images/Icons/servergroupicon.svg" :
                            (agent is Privobex.BuildMaster.Extensibility.Agents.Local.LocalAgent) ? "/Resources/Images/Icons/primaryservericon.svg" : "/Resources/Images/Icons/servericon.svg"
                    },
                    chkServer
                );
            }

            // The checkboxes have already saved every change, so only a close link with
            // TriggerRefresh is offered.
            this.MainContent.Add(
                new PageHeading
                {
                    Description = "Selected servers will appear in environment-specific server selection lists."
                },
                serverList,
                new ActionButtonContainer(
                    new CloseModalButtonLink { InnerText = "Close", TriggerRefresh = true }
                )
            );
        }
    }
}
