/*
 * Shows a modal confirmation that deactivates a whole configuration file, found by its id. One
 * shared lazy lookup feeds both the application security check and the page. Deactivate writes the
 * file back with its stored alias, path and description and the indicator set to No, which the
 * page text calls restorable. A red purge link leads to the purge page and is shown only to users
 * allowed the purge task.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.DB.Outputs;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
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
    [CanonicalUrl("/applications/configuration-files/delete-file")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ConfigurationFiles_Execute)]
    internal sealed class DeleteConfigurationFilePage : BuildMasterPage, ISecuredByApplication
    {
        private Lazy<ConfigurationFiles_Extended> getConfigFile;

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Permission is checked against the application of the stored file.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public DeleteConfigurationFilePage()
        {
            var getConfigInfo = new Lazy<ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId));
            // First throws when the lookup returns no file for the id.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
        }

        public static string BuildUrl(int configurationFileId)
        {
            return BuildBaseUrl<DeleteConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId));
        }
        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;
            // The alias is preferred over the path when set, and this title is reused as the
            // button text.
            this.Title = "Deactivate " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);

            var btnSave = new PostBackButtonLink
            {
                InnerText = this.Title
            };
            btnSave.Click += (s, e) =>
            {
                // Alias, path and description are passed back as stored, so only the indicator
                // changes, to No.
                DB.ConfigurationFiles_UpdateConfigurationFile(this.ConfigurationFileId, Privobex.Data.YNIndicator.No, configFile.ConfigurationFile_Name, configFile.FilePath_Text, configFile.Description_Text);
                // Closes the modal with true after the update call returns.
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Are you sure you want to delete the ", new B(configFile.ConfigurationFile_Name ?? configFile.FilePath_Text), " configuration file?"),
                    new P("This file can be restored later if necessary.")
                ),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(PurgeConfigurationFilePage.BuildUrl(this.ConfigurationFileId), "Purge Config File...") { Class = "button solid red" }) {Visible = WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ConfigurationFiles_Purge) },
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
