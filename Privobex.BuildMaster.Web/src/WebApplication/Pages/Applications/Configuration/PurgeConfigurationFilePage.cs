/*
 * Shows a modal confirmation page that purges one configuration file, chosen by the
 * ConfigurationFileId query-string argument. The file's row is loaded from the database once, on
 * first use, and then reused. Both the application-scope lookup and the rendered title and warning
 * read that same row. Clicking the red button runs the purge procedure and then closes the modal
 * with true; the close button leaves without purging.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    [ModalPage(Width = 512, MinimumHeight = 300)]
    [CanonicalUrl("/applications/configuration-files/purge-file")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApplicationConfigurationFiles)]
    internal sealed class PurgeConfigurationFilePage : BuildMasterPage, IScopedByApplication
    {
        private Lazy<Data.Tables.ConfigurationFiles_Extended> getConfigFile;

        public PurgeConfigurationFilePage()
        {
            // The lambda reads ConfigurationFileId only when Value is first accessed, so the
            // query-string argument must be bound before any use of the row.
            var getConfigInfo = new Lazy<Data.DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => Data.DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId));
            // First() throws if the procedure returns no row for the id.
            this.getConfigFile = new Lazy<Data.Tables.ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Scoping by application reads the loaded row, so this is where the database call can
        /// first happen.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            return BuildBaseUrl<PurgeConfigurationFilePage>(Arg(nameof(ConfigurationFileId), configurationFileId));
        }

        protected override void CreateChildControls()
        {
            var bom = this.getConfigFile.Value;

            // Falls back to the file path when the file has no name.
            this.Title = "Purge " + (bom.ConfigurationFile_Name ?? bom.FilePath_Text);

            var okButton = new PostBackButtonLink()
            {
                InnerText = this.Title,
                Class = "button solid red"
            };

            okButton.Click += (s, e) =>
            {
                // The purge runs before the modal closes, so the close is reached only if this
                // call returns.
                Data.DB.ConfigurationFiles_PurgeConfigurationFile(this.ConfigurationFileId);
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to purge the ", new B(bom.ConfigurationFile_Name ?? bom.FilePath_Text), " configuration file? This will remove all instances and historical data related to it."),
                    new P("This cannot be undone.")
                ),
                new ActionButtonContainer(
                    okButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
