/*
 * Hosts the agent editor in a popup for either adding a server or editing an existing one, and the
 * query string decides which. When serverId parses, the editor is initialized with that id.
 * Otherwise it is initialized with the Type named by agentType. Once the editor reports a save,
 * the popup is closed through CloseWindow(true).
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.ClientResources;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers")]
    internal sealed class EditServer : LegacyPopUpPageBase
    {
        public EditServer()
        {
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.ManageConfiguration }; }
        }

        /// <summary>
        /// Null when serverId is absent or not parsed by ParseN. A null value puts the page in add
        /// mode, both for the title and for how the editor is initialized.
        /// </summary>
        private int? ServerId => Privobex.BuildMaster.Util.Int.ParseN(Request.QueryString["serverId"]);
        /// <summary>
        /// Null when agentType is missing or empty. Type.GetType also returns null for a name it
        /// cannot resolve, so the editor can be handed null.
        /// </summary>
        private Type AgentType => string.IsNullOrEmpty(Request.QueryString["agentType"]) ? null : Type.GetType(Request.QueryString["agentType"]);

        protected override void CreateChildControls()
        {
            this.Title = (this.ServerId != null) ? "Edit Server" : "Add New Server";

            var agentEditor = new AgentEditorHost();
            if (this.ServerId != null)
                agentEditor.Initialize(this.ServerId.Value);
            else
                agentEditor.Initialize(this.AgentType);

            agentEditor.ExtensionSaved += (s, e) =>
            {
                this.CloseWindow(true);
            };

            this.MainContent.Add(
                new PageHeading
                {
                    Description = "Registers an external server with BuildMaster."
                },
                agentEditor
            );
        }
    }
}
