/*
 * A modal page asks the user to confirm restoring one configuration file, identified by a
 * query-string id. On confirmation it writes the file's loaded name, path, description and
 * deployable back through an update call with YN.Yes, then closes the modal with a true result.
 * The file record is fetched lazily once and shared by the title, the prompt and the application
 * scope.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Configurations;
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
    [ModalPage(Width=512, MinimumHeight=300)]
    [CanonicalUrl("/applications/configuration-files/restore-file")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageConfigurationFiles)]
    internal sealed class RestoreConfigurationFilePage : BuildMasterPage, IScopedByApplication
    {
        /// <summary>
        /// Deferring the query means ConfigurationFileId is read when the value is first used, not
        /// during construction.
        /// </summary>
        private Lazy<ConfigurationFiles_Extended> getConfigFile;

        public RestoreConfigurationFilePage()
        {
            var getConfigInfo = new Lazy<ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, null));
            // First() throws if the lookup returns no extended row for the id.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() =>
                getConfigInfo.Value.ConfigurationFiles_Extended.First());
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Reading the scope triggers the lazy query, so the record is loaded here if it has not
        /// been loaded yet.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            return BuildBaseUrl<RestoreConfigurationFilePage>(
                Arg(nameof(RestoreConfigurationFilePage.ConfigurationFileId), configurationFileId)
            );
        }

        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;
            // When the name is null, the path is shown instead, giving "Restore " followed by the
            // path.
            this.Title = "Restore " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);

            var submitButton = new PostBackButtonLink { InnerText = this.Title };
            submitButton.Click += (s, e) =>
            {
                // The stored values are passed back unchanged, so the YN flag is the only argument
                // that varies.
                DB.ConfigurationFiles_UpdateConfigurationFile(
                    this.ConfigurationFileId,
                    YN.Yes,
                    configFile.ConfigurationFile_Name,
                    configFile.FilePath_Text,
                    configFile.Description_Text,
                    configFile.Deployable_Id
                );

                // True signals to the opener that the update ran.
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                new InfoBox(new P("Are you sure you want to retore the ", new B(configFile.ConfigurationFile_Name ?? configFile.FilePath_Text), " configuration file?")),

                new ActionButtonContainer(
                    submitButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
