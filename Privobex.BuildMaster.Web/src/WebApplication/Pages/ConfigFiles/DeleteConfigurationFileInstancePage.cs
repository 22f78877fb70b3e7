/*
 * Shows a modal confirmation that deactivates one instance of a configuration file, found by file
 * id and by instance name ignoring case. The two lazies share one getConfigInfo lookup, so the
 * file and its instances are fetched once, whether the security checks or the page build reads
 * them first. Delete writes the instance back with its stored values and the indicator set to No,
 * which the page text calls restorable. A red purge link leads to the purge page and is shown only
 * to users allowed the purge task.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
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
    [CanonicalUrl("/applications/configuration-files/delete-instance")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ConfigurationFiles_Execute)]
    internal sealed class DeleteConfigurationFileInstancePage : BuildMasterPage, ISecuredByApplication, ISecuredByEnvironment
    {
        private Lazy<ConfigurationFiles_Extended> getConfigFile;
        private Lazy<ConfigurationFileInstances_Extended> getInstance;

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument]
        public string InstanceName { get; set; }

        /// <summary>
        /// The application check uses the stored file's application, not an argument supplied by
        /// the caller.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;
        /// <summary>
        /// The environment check uses the instance's environment, which can be null for instances
        /// created without one.
        /// </summary>
        int? ISecuredByEnvironment.EnvironmentId => this.getInstance.Value.Environment_Id;

        public DeleteConfigurationFileInstancePage()
        {
            var getConfigInfo = new Lazy<ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId));
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            // Matching ignores case, so "integration" finds "Integration". First throws when no
            // instance has that name.
            this.getInstance = new Lazy<ConfigurationFileInstances_Extended>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended.First(i => string.Equals(i.Instance_Name, this.InstanceName, StringComparison.OrdinalIgnoreCase)));
        }

        public static string BuildUrl(int configurationFileId, string instanceName)
        {
            return BuildBaseUrl<DeleteConfigurationFileInstancePage>(
                Arg("ConfigurationFileId", configurationFileId),
                Arg("InstanceName", instanceName)
            );
        }
        protected override void CreateChildControls()
        {
            var configFile = this.getConfigFile.Value;
            var instance = this.getInstance.Value;
            this.Title = string.Format("Delete {0} ({1})", configFile.ConfigurationFile_Name ?? configFile.FilePath_Text, instance.Instance_Name);

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Delete " + instance.Instance_Name + " Instance"
            };
            btnSave.Click += (s, e) =>
            {
                // Every stored field is passed back unchanged except the indicator, which becomes
                // No, so only that flag differs after the call.
                DB.ConfigurationFiles_UpdateConfigurationFileInstance(instance.ConfigurationFile_Id, instance.Instance_Name, instance.Environment_Id, Privobex.Data.YNIndicator.No, instance.Template_Instance_Name, instance.TransformType_Code, instance.EditorType_Code);
                // Closes the modal with true after the update call returns.
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Are you sure you want to delete the ", new B(instance.Instance_Name), " instance of " + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text) + "?"),
                    new P("This instance can be restored later if necessary.")
                ),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(PurgeConfigurationFileInstancePage.BuildUrl(this.ConfigurationFileId, this.InstanceName), "Purge Instance...") { Class = "button solid red"}) {Visible = WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ConfigurationFiles_Purge) },
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
