/*
 * Lets a user choose which environments a server belongs to, with one auto-posting check box per
 * environment. Each box starts checked when the server's environment table already holds that
 * environment. Toggling a box immediately adds or removes that pairing through a stored procedure.
 * Boxes are disabled for environments the current user may not manage.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Code;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using System.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers")]
    [Tag("environments")]
    internal sealed class ServerEnvironments : LegacyPopUpPageBase
    {
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuildMasterTasks.DeleteEnvironments }; }
        }

        public ServerEnvironments()
        {
            // Building the controls in PreInit makes the dynamically created check boxes exist
            // before postback data is loaded, so their CheckedChanged handlers fire on the round
            // trip a toggle causes.
            this.PreInit += delegate { this.EnsureChildControls(); };
        }

        protected override void CreateChildControls()
        {
            // The result is loaded as two named tables: the server row and the environments it
            // already uses.
            var data = StoredProcs.Environments_GetServer(this.parseQueryStringId("serverId", true)).ExecuteDataSet("Servers", "Environments");
            if (data.Tables["Servers"].Rows.Count == 0)
                throw new InvalidOperationException("Server not found");

            var server = data.Tables["Servers"].Rows[0];

            var serverEnvs = data.Tables["Environments"];

            this.Title = "Environments utilizing " + server["Server_Name"].ToString();

            Control chkList = new Control();

            foreach (var env in StoredProcs.Environments_GetEnvironments(null).Execute())
            {
                // Enabled depends on the user's permission for this particular environment. The
                // Select filter becomes, for example, "Environment_Id=7", and any matching row in
                // the server's environments table starts the box checked.
                var chk = new CheckBox
                {
                    Enabled = WebUserContext.CanPerformTask(BuildMasterTasks.DeleteEnvironments, null, null, env.Environment_Id, null),
                    Text = env.Environment_Name,
                    Checked = serverEnvs.Select(string.Format("{0}={1}", "Environment_Id", env.Environment_Id)).Length > 0,
                    AutoPostBack = true
                };
                chk.CheckedChanged += delegate
                {
                    // "A" is sent when the box is now checked and "R" when it is unchecked. Each
                    // handler captures its own env and chk, because a foreach variable is fresh on
                    // each iteration.
                    StoredProcs.Environments_AddOrRemoveServer(((int)server["Server_Id"]), env.Environment_Id, chk.Checked ? "A" : "R").ExecuteNonQuery();
                };

                chkList.Controls.Add(new Div(chk));
            }

            this.MainContent.Add(
                new FormFieldGroup(
                    "Environments",
                    "This server will appear in environment-specific server selection lists.",
                    true,
                    new StandardFormField(string.Empty, chkList)
                ),
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close", TriggerRefresh = true })
            );
        }
    }
}
