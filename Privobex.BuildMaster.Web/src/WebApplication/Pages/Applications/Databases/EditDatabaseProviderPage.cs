/*
 * Modal page that edits an existing database connection or creates a new one, depending on the
 * query string. A positive ProviderId means edit: the stored connection is loaded, the user's
 * rights are checked against its application and environment, and the page title names the
 * connection's type. Otherwise the page creates a connection of ProviderType. Either way, an
 * editor host does the actual editing, and a successful save closes the modal.
 */
using System;
using System.ComponentModel;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.BuildMaster.Web.WebApplication.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.ComponentModel;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases
{
    [ModalPage]
    [Tag("databases")]
    [ApplicationCanonicalUrl("/databases/edit-provider")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ApplicationSettings)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    internal sealed class EditDatabaseProviderPage : ApplicationPageBase
    {
        /// <summary>
        /// Editor control built in CreateChildControls; it owns loading and saving the connection.
        /// </summary>
        private DatabaseConnectionEditorHost ctlDatabaseProviderEditorHost;

        /// <summary>
        /// Optional; zero (the default when absent) selects create mode.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int ProviderId { get; set; }

        /// <summary>
        /// Optional; gives the connection type to create when no ProviderId is given.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type ProviderType { get; set; }

        public static string BuildUrl(int applicationId, int providerId)
        {
            return BuildBaseUrl<EditDatabaseProviderPage>(applicationId, Arg("ProviderId", providerId));
        }
        public static string BuildUrl(int applicationId, Type providerType)
        {
            return BuildBaseUrl<EditDatabaseProviderPage>(applicationId, Arg("ProviderType", providerType));
        }

        protected override void CreateChildControls()
        {
            this.ctlDatabaseProviderEditorHost = new DatabaseConnectionEditorHost
            {
                ApplicationId = this.ApplicationId
            };

            // The application context supplies the application name used in the title.
            var appContext = ApplicationContext.LoadFromRequestItems(HttpContext.Current);

            if (this.ProviderId > 0)
            {
                var provider = DB.DatabaseConnections_GetConnection(this.ProviderId);
                // Rights are checked against the stored connection's own application and
                // environment, not just the application in the URL; the environment check makes
                // editing depend on rights for that connection's environment.
                Privobex.BuildMaster.Web.Security.WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.ApplicationSettings, null, provider.Application_Id, null, null);
                Privobex.BuildMaster.Web.Security.WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.EnvironmentSettings, null, provider.Application_Id, provider.Environment_Id, null);
                this.ctlDatabaseProviderEditorHost.Initialize(this.ProviderId, this.ProviderType);

                // The display name comes from the runtime type of the deserialized configuration,
                // so the title reflects the stored connection's actual type.
                var persistedObject = Persistence.DeserializeFromPersistedObjectXml(provider.DatabaseConnection_Configuration);
                // If the type has no DisplayName attribute, ?. yields null, and string
                // concatenation treats that null as empty text.
                var displayName = persistedObject.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName;

                this.Title = "Edit " + appContext.Name + " " + displayName + " Database Connection";
            }
            else
            {
                this.ctlDatabaseProviderEditorHost.Initialize(this.ProviderId, this.ProviderType);
                // Create mode reads the display name straight from ProviderType.
                this.Title = "Create " + appContext.Name + " " + this.ProviderType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName + " Database Connection";
            }

            // Passing true to CloseModalWindow signals a completed save when the modal closes.
            this.ctlDatabaseProviderEditorHost.ExtensionSaved += delegate { this.CloseModalWindow(true); };
            this.MainContent.Add(this.ctlDatabaseProviderEditorHost);
        }
    }
}
