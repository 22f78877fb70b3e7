/*
 * Shows a modal form that creates a new database connection or edits an existing one. A lazily
 * loaded record, keyed by the optional ProviderId query argument, serves both the security check
 * and the prefilled field values. The connection types offered come from installed extensions; if
 * there are none, the page shows only a warning and a close button. When editing, the stored
 * configuration XML is deserialized to recover the connection's type and connection string, and
 * the type selector is hidden. Save builds a fresh instance of the chosen type, serializes it and
 * calls a single create-or-update routine, passing null as the id for new connections.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using A = Privobex.Web.Controls.SimpleHtml.A;
using P = Privobex.Web.Controls.SimpleHtml.P;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Databases
{
    [CanonicalUrl("/databases/edit-provider")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDatabaseProviders)]
    internal sealed class EditDatabaseProviderPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// The lookup is deferred because ProviderId is still unset while the constructor runs. It
        /// yields null when no id was supplied, and the record is fetched at most once even though
        /// both the security property and CreateChildControls read it.
        /// </summary>
        private readonly Lazy<DatabaseConnections_Extended> connection;

        public EditDatabaseProviderPage()
        {
            this.connection = new Lazy<DatabaseConnections_Extended>(
                () =>
                {
                    if (!this.ProviderId.HasValue)
                        return null;
                    else
                        return DB.DatabaseConnections_GetConnection(this.ProviderId);
                }
            );
        }

        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        [QueryStringArgument(isOptional: true)]
        public int? ProviderId { get; set; }

        /// <summary>
        /// The stored connection's own application takes precedence over the URL's value, so an
        /// existing record is secured by the application it belongs to. The URL value is used only
        /// when there is no record.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.connection.Value?.Application_Id ?? this.ApplicationId;

        /// <summary>
        /// Leave databaseConnectionId null to open the page in create mode.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, int? databaseConnectionId = null)
        {
            return HttpArgumentProvider.BuildUrl<EditDatabaseProviderPage>(Arg(nameof(ProviderId), databaseConnectionId), Arg(nameof(ApplicationId), applicationId));
        }

        protected override void CreateChildControls()
        {
            // The list is materialized so that IndexOf and the indexer used by Save both work on a
            // stable order.
            var connectionTypes = Privobex.BuildMaster.Extensibility.ExtensionsManager.GetComponentsByBaseClass<DatabaseConnection>(ExtensionComponentFilterOptions.None).ToList();

            if (!connectionTypes.Any())
            {
                this.MainContent.Add(
                    InfoBox.Warning(
                        new P("There are no database providers in any currently installed extensions."),
                        new P(
                            "Visit the ",
                            new A("extensions page")
                            {
                                Href = ExtensionsOverviewPage.BuildUrl(),
                                Target = "_top"
                            },
                            " in BuildMaster administration to install an extension."
                        )
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );

                return;
            }

            // Null for a new connection. For an existing one, the cast assumes the stored XML
            // describes a DatabaseConnection subtype.
            var instance = this.connection.Value != null
                ? (DatabaseConnection)Persistence.DeserializeFromPersistedObjectXml(this.connection.Value.DatabaseConnection_Configuration)
                : null;
            // Each option's value is the type's position in connectionTypes; with three types the
            // values are "0", "1" and "2". Save parses the selected value back into that index.
            var ddlTypes = new Select(from t in connectionTypes
                                      let i = connectionTypes.IndexOf(t)
                                      select new Option(t.Name, i.ToString()));

            var txtName = new SimpleInput
            {
                MaxLength = 50,
                Required = true,
                Value = this.connection.Value?.DatabaseConnection_Name
            };
            var txtConnectionString = new SimpleInput
            {
                Required = true,
                Value = instance?.ConnectionString
            };
            var txtDescription = new SimpleInput
            {
                Value = this.connection.Value?.DatabaseConnection_Description
            };

            // For a new connection the null-conditional operator leaves SelectedValue null, so no
            // server is preselected. The environment list below works the same way.
            var ddlServer = new Select() { SelectedValue = this.connection.Value?.ExecuteOn_Server_Id.ToString() };
            foreach (var server in DB.Servers_GetServers(YNIndicator.No))
                ddlServer.Items.Add(new Option(server.Server_Name, server.Server_Id.ToString()));

            var ddlEnvironment = new Select() { SelectedValue = this.connection.Value?.Environment_Id.ToString() };
            foreach (var environment in DB.Environments_GetEnvironments())
                ddlEnvironment.Items.Add(new Option(environment.Environment_Name, environment.Environment_Id.ToString()));

            // Unchecked by default for a new connection.
            var chkEnvironmentRestriction = new SimpleCheckBox
            {
                Text = "Restrict deployments using this connection to selected environment",
                Checked = (this.connection.Value?.RestrictEnvironment_Indicator ?? false)
            };

            var b = new PostBackButtonLink(
                "Save",
                () =>
                {
                    // An existing connection keeps its original type, because the type dropdown is
                    // hidden when editing. Only new connections use the index parsed from the
                    // dropdown.
                    var newInstance = (DatabaseConnection)Activator.CreateInstance(
                        instance?.GetType() ?? connectionTypes[int.Parse(ddlTypes.SelectedValue)].ComponentType
                    );

                    // The new instance carries only the trimmed connection string from the form.
                    newInstance.ConnectionString = txtConnectionString.Value.Trim();

                    // A blank description is stored as null through NullIf. The final argument is
                    // null for a new connection, which creates a record; otherwise the existing id
                    // is updated.
                    DB.DatabaseConnections_CreateOrUpdateConnection(
                        txtName.Value.Trim(),
                        AH.NullIf(txtDescription.Value.Trim(), string.Empty),
                        Persistence.SerializeToPersistedObjectXml(newInstance),
                        int.Parse(ddlServer.SelectedValue),
                        this.ApplicationId,
                        int.Parse(ddlEnvironment.SelectedValue),
                        chkEnvironmentRestriction.Checked,
                        this.connection.Value?.DatabaseConnection_Id
                    );
                    // On the overview page, closing this modal triggers the table refresh set
                    // through UpdateOnClose.
                    this.CloseModalWindow();
                }
            );

            // The type field is visible only when creating, since an existing connection's type is
            // fixed by its stored configuration.
            this.MainContent.Add(
                new SlimFormField("Type:", ddlTypes) { Visible = instance == null },
                new SlimFormField("Name:", txtName),
                new SlimFormField("Server:", ddlServer)
                {
                    HelpText = "Server association is only used for manual database change script deployments and as a default server for legacy plan action groups. In those cases, scripts will execute on the selected server, as if a \"for server\" statement were used in OtterScript. If you are unsure which server to select, choose \"localhost\" or whatever server represents the server that BuildMaster is installed on."
                },
                new SlimFormField("Environment:", ddlEnvironment),
                new SlimFormField("Environment restriction:", chkEnvironmentRestriction),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Connection string:", txtConnectionString),
                new ActionButtonContainer(
                    b,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
