/*
 * Two modal confirmation pages purge either a whole configuration file or one named instance of
 * it. Each page reads its ids from the query string and loads the file record lazily on first use.
 * That one loaded record supplies the title, the warning text, and the application (and, for
 * instances, the environment) reported through the ISecuredBy interfaces. A red postback button
 * calls the purge procedure and then closes the modal with true. Each page's BuildUrl produces a
 * link carrying the ids that page expects.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [CanonicalUrl("/applications/configuration-files/purge-file")]
    [ModalPage(Width = 512, MinimumHeight = 300)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ExecuteReleaseOperations)]
    internal sealed class PurgeConfigurationFilePage : BuildMasterPage, ISecuredByApplication
    {
        /// <summary>
        /// The lookup runs only when Value is first read, so it uses ConfigurationFileId after
        /// query-string binding rather than its value of 0 during construction.
        /// </summary>
        private readonly Lazy<ConfigurationFiles_Extended> getConfigFile;

        public PurgeConfigurationFilePage()
        {
            // Only the lambda below captures this local, so the stored procedure runs at most once
            // per page instance, however often getConfigFile is read.
            var getConfigInfo = new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(
                () => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId)
            );

            // First throws when the lookup returns no file row, so an unknown ConfigurationFileId
            // fails on first access instead of yielding null.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(
                () => getConfigInfo.Value.ConfigurationFiles_Extended.First()
            );
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Reading this for the application check forces the lazy lookup, so the database can be
        /// queried before CreateChildControls runs.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            return BuildMasterPage.BuildBaseUrl<PurgeConfigurationFilePage>(
                Arg(nameof(ConfigurationFileId), configurationFileId)
            );
        }

        protected override void CreateChildControls()
        {
            var config = this.getConfigFile.Value;
            // Falls back to the path when the file has no name. For example, a null name and path
            // "web.config" give the title "Purge web.config", which the button reuses as its text.
            this.Title = "Purge " + (config.ConfigurationFile_Name ?? config.FilePath_Text);

            var btnPurge = new PostBackButtonLink
            {
                InnerText = this.Title,
                Class = "button solid red"
            };
            // If the purge call throws, CloseModalWindowWithArgs is never reached.
            btnPurge.Click += (s, e) =>
            {
                DB.ConfigurationFiles_PurgeConfigurationFile(this.ConfigurationFileId);
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P(
                        "Are you sure you want to purge the ", new B(config.ConfigurationFile_Name ?? config.FilePath_Text), " configuration file? This will remove all instances and historical data related to it."
                    ),
                    new P("This cannot be undone.")
                ),
                new ActionButtonContainer(
                    btnPurge,
                    new CloseModalButtonLink()
                )
            );
        }
    }

    [CanonicalUrl("/applications/configuration-files/purge-instance")]
    [ModalPage(Width = 512, MinimumHeight = 300)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ExecuteReleaseOperations)]
    internal sealed class PurgeConfigurationFileInstancePage : BuildMasterPage, ISecuredByApplication, ISecuredByEnvironment
    {
        private readonly Lazy<ConfigurationFiles_Extended> getConfigFile;
        /// <summary>
        /// Both lazies read the same getConfigInfo, so the file and its instance come from a single
        /// lookup.
        /// </summary>
        private readonly Lazy<ConfigurationFileInstances_Extended> getInstance;

        public PurgeConfigurationFileInstancePage()
        {
            var getConfigInfo = new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(
                () => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId)
            );

            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(
                () => getConfigInfo.Value.ConfigurationFiles_Extended.First()
            );

            // Matches names case-insensitively, so "prod" finds "Prod". First throws when no
            // instance has that name, and both EnvironmentId and CreateChildControls depend on
            // this value.
            this.getInstance = new Lazy<ConfigurationFileInstances_Extended>(
                () => getConfigInfo.Value.ConfigurationFileInstances_Extended.First(i => string.Equals(i.Instance_Name, this.InstanceName, StringComparison.OrdinalIgnoreCase))
            );
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument]
        public string InstanceName { get; set; }

        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;
        int? ISecuredByEnvironment.EnvironmentId => this.getInstance.Value.Environment_Id;

        public static string BuildUrl(int configurationFileId, string instanceName)
        {
            return BuildMasterPage.BuildBaseUrl<PurgeConfigurationFileInstancePage>(
                Arg(nameof(ConfigurationFileId), configurationFileId),
                Arg(nameof(InstanceName), instanceName)
            );
        }

        protected override void CreateChildControls()
        {
            var config = this.getConfigFile.Value;
            var instance = this.getInstance.Value;
            // For example, a null name, path "app.config" and instance "Prod" give "Purge
            // app.config (Prod)".
            this.Title = string.Format("Purge {0} ({1})", config.ConfigurationFile_Name ?? config.FilePath_Text, instance.Instance_Name);

            var btnPurge = new PostBackButtonLink
            {
                InnerText = "Purge " + instance.Instance_Name + " Instance",
                Class = "button solid red"
            };
            btnPurge.Click += (s, e) =>
            {
                // Passes InstanceName exactly as it came from the query string, not the stored
                // casing, along with a fixed true argument. The modal closes only after this
                // returns.
                DB.ConfigurationFiles_PurgeConfigurationFileInstance(this.ConfigurationFileId, this.InstanceName, true);
                this.CloseModalWindowWithArgs(true);
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P(
                        "Are you sure you want to purge the ", new B(instance.Instance_Name), " instance of " + (config.ConfigurationFile_Name ?? config.FilePath_Text) + "? ",
                        "This will remove any historical data related to the instance and unlink any template instances assigned to it."
                    ),
                    new P("This cannot be undone.")
                ),
                new ActionButtonContainer(
                    btnPurge,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
