/*
 * Shows a modal confirmation that sets a configuration file active again. The file row is loaded
 * lazily from the query-string id, and both the application security check and CreateChildControls
 * read that one cached row. Confirming posts back, writes the row back as active and closes the
 * modal with true; the close button leaves without writing.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.DB.Outputs;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage(Width = 512, MinimumHeight = 300)]
    [CanonicalUrl("/applications/configuration-files/restore-file")]
    [SecuredTaskRequired(BuildMasterSecuredTask.CreateReleases)]
    internal sealed class RestoreConfigurationFilePage : BuildMasterPage, ISecuredByApplication
    {
        private Lazy<ConfigurationFiles_Extended> getConfigFile;

        public RestoreConfigurationFilePage()
        {
            // Deferred so the query runs only after ConfigurationFileId has been bound from the
            // query string, not when the constructor runs.
            var getConfigInfo = new Lazy<ConfigurationFiles_GetConfigurationFile>(() =>
                DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId));

            // First throws when the id matches no file, so an unknown id fails on first access.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Security takes the application from the stored file row rather than from anything the
        /// caller supplies.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            return BuildBaseUrl<RestoreConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId));
        }

        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;

            // The display name falls back to the file path when the file has no name.
            this.Title = "Restore " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);

            // The button text repeats the title, for example "Restore app.config" for an unnamed
            // file with that path.
            var btnRestore = new PostBackButtonLink { InnerText = this.Title };
            // The handler closes over configFile, so the write uses the row loaded during this
            // same postback.
            btnRestore.Click += (s, e) =>
            {
                // Restoring means setting the file active again, with its name, path, description
                // and deployable written back unchanged from the row loaded for this request.
                DB.ConfigurationFiles_UpdateConfigurationFile(
                    ConfigurationFileId,
                    Privobex.Data.YNIndicator.Yes,
                    configFile.ConfigurationFile_Name,
                    configFile.FilePath_Text,
                    configFile.Description_Text
                );
                // Closes the modal and passes true, so the opener can tell a restore happened
                // apart from a cancel.
                this.CloseModalWindowWithArgs(true);
            };

            // The message shows the same name-or-path fallback that the title uses.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P(
                    "Are you sure you want to retore the ", new B(configFile.ConfigurationFile_Name ?? configFile.FilePath_Text), " configuration file?"
                )),
                new ActionButtonContainer(
                    btnRestore,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
