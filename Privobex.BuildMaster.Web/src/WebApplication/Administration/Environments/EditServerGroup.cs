/*
 * Popup that creates a server group or renames an existing one, depending on whether serverId is
 * in the query string. In edit mode the server row is loaded, rejected if its
 * ServerGroup_Indicator is "N", and its name prefilled. The name box checks that the name is
 * unique against the list from Environments_GetServers. The save button writes through
 * Environments_CreateOrUpdateServer with the group indicator set, then closes the popup with a
 * link to the group's page. Two license checks run on every render, and each can hide the save
 * button and add an error box.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.ClientResources;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Extensibility;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers")]
    internal sealed class EditServerGroup : LegacyPopUpPageBase
    {
        private int? ServerId => Util.Int.ParseN(Request.QueryString["serverId"]);

        public EditServerGroup()
        {
            this.Title = "Create Server Group";
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq152; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageConfiguration }; }
        }
        protected override void CreateChildControls()
        {
            string serverName = null;
            
            // A serverId means edit mode. Without one, the page creates a new group and keeps the
            // title set in the constructor.
            if (this.ServerId != null)
            {
                this.Title = "Edit Server Group";

                var server = StoredProcs
                    .Environments_GetServer(this.ServerId).Execute()
                    .Servers
                    .FirstOrDefault();
                if (server.ServerGroup_Indicator.Equals("N"))
                    throw new InvalidOperationException("The server being edited is not a server group.");

                serverName = server.Server_Name;
            }

            // Prefilled with the existing name in edit mode, or empty when creating. Required
            // makes a blank name fail validation.
            var txtServerGroupName = new ValidatingTextBox
            {
                Text = serverName ?? "",
                Required = true,
                Width = 270
            };
            txtServerGroupName.ServerValidate += (s, e) =>
            {
                var servers = StoredProcs.Environments_GetServers(YN.Yes).Execute();

                if (ServerId != null)
                {
                    // In edit mode the group's current name is accepted only by an exact,
                    // case-sensitive match. Any other value, including a case-only change of that
                    // name, is invalid if it equals any listed server name ignoring case. Example:
                    // renaming "Web" to "Build" passes unless a server called "build" exists, and
                    // "Web" to "web" fails because "Web" itself matches.
                    var serverToExclude = servers.Where(srv => srv.Server_Id == ServerId).First().Server_Name;

                    e.IsValid = (e.Value == serverToExclude)
                        || (!servers.Where(srv => string.Equals(srv.Server_Name, e.Value, StringComparison.OrdinalIgnoreCase)).Any());
                }
                else
                    e.IsValid = !servers.Where(srv => string.Equals(srv.Server_Name, e.Value, StringComparison.OrdinalIgnoreCase)).Any();
            };

            var btnSave = new PostBackButtonLink { InnerText = string.Format("{0} Group", ((ServerId != null) ? "Save" : "Create")) };
            btnSave.Click += (s, e) =>
            {
                var createOrUpdateServer = StoredProcs
                    .Environments_CreateOrUpdateServer(
                        Server_Id: ServerId,
                        Server_Name: txtServerGroupName.Text,
                        ServerGroup_Indicator: YN.Yes,
                        Server_Description: null,
                        Operations_UserName: null,
                        Operations_Password_Text: null,
                        Active_Indicator: YN.Yes
                    );

                // The redirect uses the Server_Id read back from the call object after it
                // executes, rather than ServerId from the query string.
                createOrUpdateServer.ExecuteNonQuery();

                this.CloseWindow(WUtil.RoutedUrl<ServerGroup>("serverId=" + createOrUpdateServer.Server_Id));
            };

            // The ! is applied before ??, so this reads as (!ServerGroups) ?? true. A license
            // value of false or null hides the save button, and only true leaves it visible.
            if (!Privobex.BuildMaster.Licensing.LicensingInformation.Instance.ServerGroups ?? true)
            {
                btnSave.Visible = false;

                this.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBox.InfoBoxTypes.Error,
                        Controls = { new LiteralControl("The current license does not allow the creation of server groups.") }
                    }
                );
            }

            // Counts every row returned by Environments_GetServers(YN.Yes), and also runs in edit
            // mode. For example, with MaxServers 5 and 5 rows, saving is blocked even for a
            // rename. This box and the one above can both appear.
            int numServersInLicense = StoredProcs.Environments_GetServers(YN.Yes).ExecuteDataTable().Rows.Count;
            if (Privobex.BuildMaster.Licensing.LicensingInformation.Instance.MaxServers <= numServersInLicense)
            {
                btnSave.Visible = false;

                this.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBox.InfoBoxTypes.Error,
                        Controls = { new LiteralControl("You have reached the maximum number of server groups as permitted by the license.") }
                    }
                );
            }
          
            this.MainContent.Add(
                new FormFieldGroup(
                    "Server Group Name", 
                    "The unique name used to identify this server group.",
                    true,
                    new StandardFormField("Server Group Name:", txtServerGroupName)
                ),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
