/*
 * Shows a modal confirmation for deactivating one named instance of a configuration file, and
 * deactivates it on postback. A single lazily run query for the file supplies both the file row
 * and the instance row, which feed the application and environment scopes as well as the page
 * controls. Confirming re-saves the instance with its active flag off and closes the dialog; a
 * purge link is shown only to users with purge rights.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    [ModalPage(Width = 512, MinimumHeight = 300)]
    [CanonicalUrl("/applications/configuration-files/delete-instance")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageTemplates)]
    internal sealed class DeleteConfigurationFileInstancePage : BuildMasterPage, IScopedByApplication, IScopedByEnvironment
    {
        private Lazy<Tables.ConfigurationFiles_Extended> getConfigFile;
        /// <summary>
        /// Shares the same deferred query result as getConfigFile, so touching both still runs the
        /// database call once.
        /// </summary>
        private Lazy<Tables.ConfigurationFileInstances_Extended> getInstance;

        public DeleteConfigurationFileInstancePage()
        {
            var getConfigInfo = new Lazy<Data.DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => Data.DB.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id: this.ConfigurationFileId));
            this.getConfigFile = new Lazy<Tables.ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            // Matches the instance name ignoring case, so an InstanceName of "prod" finds a stored
            // "Prod"; First() throws when no instance matches.
            this.getInstance = new Lazy<Tables.ConfigurationFileInstances_Extended>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended.First(i => string.Equals(i.Instance_Name, this.InstanceName, StringComparison.OrdinalIgnoreCase)));
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument]
        public string InstanceName { get; set; }

        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;
        /// <summary>
        /// Environment scope comes from the matched instance, so evaluating it also requires that
        /// instance to exist.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId => this.getInstance.Value.Environment_Id;

        public static string BuildUrl(int configurationFileId, string instanceName)
        {
            // Both values become query-string arguments matching the two bound properties.
            return BuildBaseUrl<DeleteConfigurationFileInstancePage>(
                Arg("ConfigurationFileId", configurationFileId),
                Arg("InstanceName", instanceName)
            );
        }

        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;
            var instance = this.getInstance.Value;

            // The title uses the stored instance casing, e.g. file name null, path "app.config",
            // instance "Prod" gives "Delete app.config (Prod)".
            this.Title = $"Delete {configFile.ConfigurationFile_Name ?? configFile.FilePath_Text} ({instance.Instance_Name})";
            var linkDelete = new PostBackButtonLink
            {
                InnerText = "Delete " + instance.Instance_Name + " Instance"
            };
            linkDelete.Click += (s, e) =>
            {
                // Uses the id and name from the loaded instance rather than the query string, and
                // re-sends its environment, template, transform and editor values with only the
                // active flag turned off.
                Data.DB.ConfigurationFiles_UpdateConfigurationFileInstance(
                    ConfigurationFile_Id: instance.ConfigurationFile_Id,
                    Instance_Name: instance.Instance_Name,
                    Environment_Id: instance.Environment_Id,
                    Active_Indicator: false,
                    Template_Instance_Name: instance.Template_Instance_Name,
                    TransformType_Code: instance.TransformType_Code,
                    EditorType_Code: instance.EditorType_Code
                );
                // Passes true back to the window that opened the modal after the update has run.
                this.CloseModalWindowWithArgs(true);
            };

            // The purge link passes the query-string InstanceName as received, not the stored
            // casing used in the title and update.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Are you sure you want to delete the ", new B(instance.Instance_Name), $" instance of {configFile.ConfigurationFile_Name ?? configFile.FilePath_Text}?"),
                    new P("This instance can be restored later if necessary.")
                ),
                new ActionButtonContainer(new LeftAlignedButtonContainer(new ButtonLink(PurgeConfigurationFileInstancePage.BuildUrl(this.ConfigurationFileId, this.InstanceName), "Purge Instance...") { Class = "button solid red" }) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PurgeItems) }, linkDelete, new CloseModalButtonLink())
            );
        }
    }
}
