/*
 * Modal host that creates a new server or edits an existing one, together with its agent
 * configuration. Initialize(Type) starts a fresh agent of that type. Initialize(int) loads the
 * server row and its associated environments, and CreateChildControls then fills the form from
 * them. If no server was loaded, the form uses new-server defaults. SaveExtension builds the agent
 * from the extension editor, serializes it to persisted XML and writes it with the form values.
 * The server id it passes decides between create (null) and update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
#pragma warning disable 0169, 0414, 0649

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Modal used to create or update servers in BuildMaster.
    /// </summary>
    internal sealed class AgentEditorHost : ExtensionEditorHostBase<BuildMasterAgent>
    {
        /// <summary>
        /// Loaded only when editing an existing server; null means a new server is being created,
        /// which drives every default below.
        /// </summary>
        private Data.Tables.Servers server;
        /// <summary>
        /// Checked on postback by the ServerValidate handler below, which tests uniqueness first
        /// and then name format.
        /// </summary>
        private Privobex.Web.Controls.ValidatingTextBox txtServerName;
        private CheckBox chkActive;
        private CheckBox chkLogServerErrors;
        private CheckBox chkRestrictServerEnvironments;
        private TagTextBox txtEnvironments;
        /// <summary>
        /// Set only by Initialize(int), and read only when server is non-null to preselect
        /// environment tags.
        /// </summary>
        private IEnumerable<Environments_Extended> environments;

        protected override string FriendlyExtensionComponentName => "Agent";

        /// <summary>
        /// Null for a new server. It is the create-or-update key in SaveExtension, and the value 1
        /// locks the name field.
        /// </summary>
        private int? ServerId => this.server?.Server_Id;

        public void Initialize(Type agentType)
        {
            this.InitializeNew(agentType);
        }
        /// <summary>
        /// Must run before CreateChildControls; otherwise the form is built with new-server
        /// defaults.
        /// </summary>
        public void Initialize(int serverId)
        {
            var data = DB.Servers_GetServer(serverId);
            // First() throws if no server matches the id, so the id must refer to an existing row.
            this.server = data.Servers.First();
            this.environments = data.Environments_Extended;

            this.InitializeExisting(this.server.Agent_Configuration);
        }

        protected override void CreateChildControls()
        {
            // Disabled when editing the server with id 1, so that server's name cannot be changed
            // here; names are capped at 50 characters.
            this.txtServerName = new Privobex.Web.Controls.ValidatingTextBox
            {
                Required = true,
                MaxLength = 50,
                Text = this.server != null ? this.server.Server_Name : string.Empty,
                Enabled = this.ServerId != 1
            };

            this.txtServerName.ValidatorText = "Must be unique and contain alphanumeric characters, spaces, periods, underscores, or dashes.";
            // Uniqueness is checked case-insensitively against the list fetched with YN.Yes, then
            // the name format is checked only if it is unique.
            this.txtServerName.ServerValidate += (s, e) =>
            {
                var servers = DB.Servers_GetServers((YNIndicator)YN.Yes);
                if (this.ServerId != null)
                {
                    // Current stored name, not the edited text, so the comparison is against what
                    // is saved.
                    string n = this.server.Server_Name;
                    // Keeping the current name in any casing passes, so renaming "Web01" to
                    // "WEB01" is not rejected as a clash with itself.
                    e.IsValid = string.Equals(this.txtServerName.Text, n, StringComparison.OrdinalIgnoreCase) ||
                        !servers.Where(v => string.Equals(v.Server_Name, this.txtServerName.Text, StringComparison.OrdinalIgnoreCase)).Any();
                }
                else
                {
                    // New servers must not match any listed name in any casing, e.g. "web01" is
                    // rejected when "Web01" exists.
                    e.IsValid = !servers.Where(v => string.Equals(v.Server_Name, this.txtServerName.Text, StringComparison.OrdinalIgnoreCase)).Any();
                }

                // Format is checked only after uniqueness passes, so one validator message covers
                // both failures.
                if (e.IsValid)
                    e.IsValid = CommonNameValidator.Server(this.txtServerName.Text);
            };

            // New servers default to active with error logging on; the restriction checkbox below
            // defaults to off.
            this.chkActive = new CheckBox
            {
                Text = "Server is active",
                Checked = this.server != null ? (bool)this.server.Active_Indicator : true
            };

            this.chkLogServerErrors = new CheckBox
            {
                Text = "Log errors when this server is not accessible",
                Checked = this.server != null ? (bool)this.server.LogServerErrors_Indicator : true
            };

            this.chkRestrictServerEnvironments = new CheckBox
            {
                Text = "Restrict execution on this server to associated environments",
                Checked = this.server != null ? (bool)this.server.Restricted_Indicator : false
            };

            // Offers every environment name as a tag; existing servers preselect their associated
            // environments, new ones start empty.
            this.txtEnvironments = new TagTextBox(
                from e in DB.Environments_GetEnvironments() 
                select e.Environment_Name,
                this.server == null ? Enumerable.Empty<string>() : from e in this.environments select e.Environment_Name);
                

            // Control order sets the form layout. The agent's own editor sits between the logging
            // and environment fields. The restriction field stays hidden unless the configuration
            // enforces server restrictions.
            this.Controls.Add(
                new SlimFormField("Server name:", this.txtServerName),
                new SlimFormField("Active:", this.chkActive)
                {
                    HelpText = "A server that is marked as inactive will not be initialized during an execution and will not be automatically updated by BuildMaster."
                },
                new SlimFormField("Error logging:", this.chkLogServerErrors)
                {
                    HelpText = "Servers with this option unchecked will not log errors if they cannot be accessed during a status check. This is useful for development or other non-production servers that may not always be running."
                },
                this.ExtensionEditor,
                new SlimFormField("Environments:", this.txtEnvironments),

                new SlimFormField("Restriction:", this.chkRestrictServerEnvironments)
                {
                    Visible = BuildMasterConfig.Agents.EnforceServerRestrictions,
                    HelpText = "If restricted, targeting this server directly or through a server variable in the context of any environments not listed above will cause deployments to fail."
                },

                new ActionButtonContainer(this.SaveButton, new CloseModalButtonLink())
            );

            // The extension editor is only shown when the agent type supplies a custom editor.
            this.ExtensionEditor.Visible = this.UsingCustomEditor;
        }

        protected override void SaveExtension()
        {
            // Despite its name, this is the agent instance built from the editor's inputs, not a
            // server row.
            var server = this.ExtensionEditor.CreateFromForm();
            // Selected tags become environment ids by case-insensitive name match against the
            // current environment list, joined with commas in that list's order. For example, tags
            // "prod" and "QA" matching ids 3 and 7 give "3,7". Tags naming no current environment
            // are dropped. A null ServerId creates a row; otherwise that row is updated.
            DB.Servers_CreateOrUpdateServer(
                this.txtServerName.Text,
                Serialization.Persistence.SerializeToPersistedObjectXml(server),
                this.chkActive.Checked,
                this.chkRestrictServerEnvironments.Checked,
                string.Join(",", (from e in DB.Environments_GetEnvironments() where txtEnvironments.SelectedTags.Contains(e.Environment_Name,StringComparer.OrdinalIgnoreCase) select e.Environment_Id.ToString())),
                null,
                this.chkLogServerErrors.Checked,
                this.ServerId
            );
        }

        /// <summary>
        /// Agent editors get no application, environment or plan context.
        /// </summary>
        protected override ExtensionEditorContext CreateEditorContext() => ExtensionEditorContext.Empty;
    }
}
