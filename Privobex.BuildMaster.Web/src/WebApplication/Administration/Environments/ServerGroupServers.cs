/*
 * Popup for choosing which plain servers belong to the server group named by groupId.
 * GetServersInGroup supplies the member ids used to pre-select items. GetAvailableServers supplies
 * the candidates, leaving out the group itself and every server group. On save, every listed
 * server is sent an add or remove according to its checkbox, then the popup closes.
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
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Serialization;
using Privobex.BuildMaster.Web;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers"), Tag("server-groups")]
    public sealed class ServerGroupServers : LegacyPopUpPageBase
    {
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq152; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageConfiguration }; }
        }
        private int GroupId => this.parseQueryStringId("groupId", true);

        public ServerGroupServers()
        {
            // Building the controls during Load means the checkbox list and the save button, with
            // its Click handler, exist before postback events are raised.
            this.Load += (s, e) => EnsureChildControls();
        }

        #region Control Composition

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            DataRow serverGroup = StoredProcs.Environments_GetServer(this.GroupId).ExecuteDataRow();
            List<int> serversInGroup = this.GetServersInGroup();

            // setup form
            this.Title = "Servers in " + (string)serverGroup["Server_Name"];
            
            DataTable availableServers = this.GetAvailableServers();

            var serverList = new CheckBoxList();
            foreach (DataRow sr in availableServers.Rows)
            {
                // Each item's value is the Server_Id as text, which the save handler parses back
                // with int.Parse.
                serverList.Items.Add(
                    new ListItem((string)sr["Server_Name"], sr["Server_Id"].ToString())
                    {
                        Selected = serversInGroup.Contains((int)sr["Server_Id"])
                    }
                );
            }

            var btnSave = new Button { CssClass = "button", Text = "Save" };
            btnSave.Click += (s, e) =>
            {
                // Every item is sent, not just the changed ones. Selected items get Add and
                // unselected ones get Remove, even servers that were never in the group.
                foreach (ListItem li in serverList.Items)
                {
                    StoredProcs
                        .Environments_AddOrRemoveServerFromGroup(
                            int.Parse(li.Value),
                            this.GroupId,
                            li.Selected ? AddOrRemove.Add : AddOrRemove.Remove
                        )
                        .ExecuteNonQuery();
                }

                this.CloseWindow(true);
            };

            // The heading reuses the title set above, HTML-encoded.
            this.MainContent.Add(
                new LiteralControl("<h2>" + HttpUtility.HtmlEncode(this.Title) + "</h2>"),
                new FormFieldGroup(
                    "Servers",
                    "Selected servers will be included in the server group.",
                    true,
                    new StandardFormField(string.Empty, serverList)
                ) { Narrow = true },
                btnSave,
                new LiteralControl("&nbsp;"),
                new CloseModalButtonLink()
            );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the full server table minus the group's own row and any row flagged as a server
        /// group, ready to bind as checkbox candidates.
        /// </summary>
        private DataTable GetAvailableServers()
        {
            int groupID = this.GroupId;
            DataRow serverGroup = StoredProcs.Environments_GetServer(groupID).ExecuteDataRow();

            // get all servers
            DataTable serverList = StoredProcs.Environments_GetServers(YN.Yes).ExecuteDataTable();

            // remove the group itself and all server groups
            var removeRows = new List<DataRow>();

            int serverID;
            foreach (DataRow r in serverList.Rows)
            {
                serverID = (int)r["Server_Id"];

                if (serverID == groupID || (string)r["ServerGroup_Indicator"] == YN.Yes)
                    removeRows.Add(r);
            }

            // Rows are collected first and removed after the loop, because removing them inside
            // the foreach would modify the collection being enumerated.
            foreach (DataRow r in removeRows)
                serverList.Rows.Remove(r);

            return serverList;
        }
        /// <summary>
        /// Turns the group's member rows into their Server_Id values, which CreateChildControls
        /// uses to decide which items start selected.
        /// </summary>
        private List<int> GetServersInGroup()
        {
            DataTable dt = StoredProcs.Environments_GetServersInGroup(this.GroupId, YN.Yes).ExecuteDataTable();
            List<int> list = new List<int>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add((int)row["Server_Id"]);
            }

            return list;
        }

        #endregion
    }
}
