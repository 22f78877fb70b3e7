/*
 * Shows a modal confirmation for deactivating one configuration file, and deactivates it on
 * postback. The file row is loaded lazily from the query-string id the first time the application
 * scope or the controls need it, so the lookup runs after the id has been bound. Confirming
 * re-saves the row with its active flag set to No and closes the dialog, while purging is left to
 * a separate page that only users with purge rights can reach.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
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
    [CanonicalUrl("/applications/configuration-files/delete-file")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageTemplates)]
    internal sealed class DeleteConfigurationFilePage : BuildMasterPage, IScopedByApplication
    {
        /// <summary>
        /// Deferred lookup of the file row; reading Value runs the query once and caches the first
        /// returned row.
        /// </summary>
        private Lazy<Tables.ConfigurationFiles_Extended> getConfigFile;

        public DeleteConfigurationFilePage()
        {
            // The lambdas read ConfigurationFileId only when evaluated, not here in the
            // constructor, so the id is taken from its value at first access rather than its
            // initial zero.
            var getConfigInfo = new Lazy<Data.DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => Data.DB.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id: this.ConfigurationFileId));
            this.getConfigFile = new Lazy<Tables.ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Scoping by application forces the file lookup; First() throws if no row exists for the
        /// id.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            // The produced URL carries the id as the ConfigurationFileId argument that the
            // property is bound from.
            return BuildBaseUrl<DeleteConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId));
        }

        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;

            // Falls back to the path when the file has no name, e.g. a null name and path
            // "web.config" give "Deactivate web.config".
            this.Title = "Deactivate " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text);

            // The button text copies Title as set just above, so that assignment must come first.
            var linkDelete = new PostBackButtonLink
            {
                InnerText = this.Title
            };
            linkDelete.Click += (s, e) =>
            {
                // Sends back the loaded name, path, description and deployable with only the
                // active flag changed to No.
                Data.DB.ConfigurationFiles_UpdateConfigurationFile
                (
                    ConfigurationFile_Id: this.ConfigurationFileId,
                    Active_Indicator: YN.No,
                    ConfigurationFile_Name: configFile.ConfigurationFile_Name,
                    FilePath_Text: configFile.FilePath_Text,
                    Description_Text: configFile.Description_Text,
                    Deployable_Id: configFile.Deployable_Id
                );
                this.CloseModalWindowWithArgs(true);
            };

            // The purge link is rendered only for users allowed to purge; this page itself needs
            // template rights.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Are you sure you want to delete the ", new B(configFile.ConfigurationFile_Name ?? configFile.FilePath_Text), " configuration file?"),
                    new P("This file can be restored later if necessary.")
                ),
                new ActionButtonContainer(new LeftAlignedButtonContainer(new ButtonLink(PurgeConfigurationFilePage.BuildUrl(this.ConfigurationFileId), "Purge Config File...") { Class = "button solid red" }) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PurgeItems) }, linkDelete, new CloseModalButtonLink())
            );
        }
    }
}
