/*
 * Edits a database connection in a modal form: a provider-specific editor plus name, server,
 * environment, environment restriction and description fields. Initialize either loads an existing
 * connection by ID and copies its stored values into the fields, or starts a blank editor for a
 * given connection type. Initialize writes to the form controls that CreateChildControls creates,
 * so those controls must exist by then. SaveExtension builds the connection from the editor,
 * serializes it to persisted-object XML and passes it with the form values to a single
 * create-or-update call, keeping the returned ID. ApplicationId feeds both the editor context and
 * the saved record.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Data;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Extensions
{
    internal sealed class DatabaseConnectionEditorHost : ExtensionEditorHostBase<DatabaseConnection>
    {
        private DropDownList ddlServer;
        private DropDownList ddlEnvironment;
        private ValidatingTextBox txtName;
        private ValidatingTextBox txtDescription;
        private SimpleCheckBox chkEnvironmentRestriction;

        protected override string FriendlyExtensionComponentName => "Database Connection";

        public int ApplicationId { get; set; }
        public int? DatabaseConnectionId { get; set; }

        /// <summary>
        /// A positive ID loads that existing connection; otherwise the type must be a concrete
        /// DatabaseConnection subclass. The type is checked whenever it is non-null, even when an
        /// ID is given. For example, (0, null) throws ArgumentOutOfRangeException, and (7, an
        /// abstract type) throws ArgumentException.
        /// </summary>
        public void Initialize(int databaseConnectionId, Type databaseConnectionType)
        {
            if (databaseConnectionId <= 0 && databaseConnectionType == null)
                throw new ArgumentOutOfRangeException("databaseConnectionId");
            if (databaseConnectionType != null && (!databaseConnectionType.IsSubclassOf(typeof(DatabaseConnection)) || databaseConnectionType.IsAbstract))
                throw new ArgumentException("Invalid provider type.");

            if (databaseConnectionId > 0)
            {
                this.DatabaseConnectionId = databaseConnectionId;
                var conn = DB.DatabaseConnections_GetConnection(databaseConnectionId);
                if (conn == null)
                    throw new ArgumentException("Invalid connection ID.");

                this.InitializeExisting(conn.DatabaseConnection_Configuration);
                this.ddlServer.SelectedValue = conn.ExecuteOn_Server_Id.ToString();
                this.ddlEnvironment.SelectedValue = conn.Environment_Id.ToString();
                this.txtName.Text = conn.DatabaseConnection_Name;
                this.txtDescription.Text = conn.DatabaseConnection_Description;
                // The stored Y/N indicator is converted explicitly to bool for the checkbox.
                this.chkEnvironmentRestriction.Checked = (bool)conn.RestrictEnvironment_Indicator;
            }
            else
            {
                this.InitializeNew(databaseConnectionType);
            }
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            return new DatabaseConnectionEditorContext(this.ApplicationId);
        }
        /// <summary>
        /// Passing DatabaseConnectionId, which is null for a new connection, chooses between create
        /// and update. The returned ID is kept so a second save updates the same record. The
        /// description is trimmed, and an empty one is stored as null. The dropdown values are
        /// parsed with int.Parse, so an empty selection throws FormatException.
        /// </summary>
        protected override void SaveExtension()
        {
            var conn = this.CreateExtensionFromExtensionEditor();
            this.DatabaseConnectionId = DB.DatabaseConnections_CreateOrUpdateConnection(this.txtName.Text.Trim(), AH.NullIf(this.txtDescription.Text.Trim(), string.Empty), Persistence.SerializeToPersistedObjectXml(conn), int.Parse(this.ddlServer.SelectedValue), this.ApplicationId, int.Parse(this.ddlEnvironment.SelectedValue), (YNIndicator)this.chkEnvironmentRestriction.Checked, DatabaseConnectionId);
        }

        protected override void CreateChildControls()
        {
            // The name is required and limited to 50 characters.
            this.txtName = new ValidatingTextBox { MaxLength = 50, Required = true };

            this.ddlServer = new DropDownList();
            // Each item's value is the server ID as a string, which SaveExtension parses back to
            // an int; the environment list below works the same way.
            foreach (var server in DB.Servers_GetServers((YNIndicator)false))
                this.ddlServer.Items.Add(new ListItem(server.Server_Name, server.Server_Id.ToString()));

            this.ddlEnvironment = new DropDownList();
            foreach (var env in DB.Environments_GetEnvironments())
                this.ddlEnvironment.Items.Add(new ListItem(env.Environment_Name, env.Environment_Id.ToString()));

            this.txtDescription = new ValidatingTextBox();
            this.chkEnvironmentRestriction = new SimpleCheckBox { Text = "Restrict deployments using this connection to selected environment" };

            // The fields render in this order: the standard fields, then the provider's own
            // editor, then the Save and close-modal buttons.
            this.Controls.Add(
                new SlimFormField("Name:", this.txtName),
                new SlimFormField("Server:", this.ddlServer)
                {
                    HelpText = "Server association is only used for manual database change script deployments and as a default server for legacy plan action groups. In those cases, scripts will execute on the selected server, as if a \"for server\" statement were used in OtterScript. If you are unsure which server to select, choose \"localhost\" or whatever server represents the server that BuildMaster is installed on."
                },
                new SlimFormField("Environment:", this.ddlEnvironment),
                new SlimFormField("Environment restriction:", this.chkEnvironmentRestriction),
                new SlimFormField("Description:", this.txtDescription),
                this.ExtensionEditor,
                new ActionButtonContainer(this.SaveButton, new CloseModalButtonLink())
            );
        }
    }
}
