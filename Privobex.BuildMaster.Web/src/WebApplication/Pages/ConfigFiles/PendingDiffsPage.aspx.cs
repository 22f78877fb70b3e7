/*
 * Renders a popup page for one stored version of a configuration file instance, looked up by file
 * id, instance name and version number. Access is checked against that version's application and
 * environment. The page places an empty pre element in the body. On document ready, it calls the
 * client-side BmPendingDiffsPage_Init with that element's id, the instance name and the version's
 * stored text, and includes the diff_match_patch script.
 */
using System;
using Privobex.BuildMaster.Data;
using System.Linq;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using static Privobex.PrivobexLib;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [CanonicalUrl("/applications/configuration-files/edit/compare-pending")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewConfigurationFiles)]
    internal sealed class PendingDiffsPage : BuildMasterPage, ISecuredByApplication, ISecuredByEnvironment
    {
        private Lazy<ConfigurationFileVersions_Extended> getConfigVersion;

        public PendingDiffsPage()
        {
            // Deferred until first use so the query-string properties are bound. `First()` throws
            // when no version matches the file, instance and number.
            this.getConfigVersion = new Lazy<ConfigurationFileVersions_Extended>(() => DB.ConfigurationFiles_GetConfigurationFileVersion(this.ConfigurationFileId, this.InstanceName, this.VersionNumber).First());
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        [QueryStringArgument]
        public string InstanceName { get; set; }

        [QueryStringArgument]
        public int VersionNumber { get; set; }

        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;

        /// <summary>
        /// Both security ids come from the same lazily loaded version record, so the query runs
        /// once.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigVersion.Value.Application_Id;
        int? ISecuredByEnvironment.EnvironmentId => this.getConfigVersion.Value.Environment_Id;

        public static string BuildUrl(int configurationFileId, string instanceName, int versionNumber)
        {
            return BuildBaseUrl<PendingDiffsPage>(
                Arg("ConfigurationFileId", configurationFileId),
                Arg("InstanceName", instanceName),
                Arg("VersionNumber", versionNumber)
            );
        }

        protected override void CreateChildControls()
        {
            // The script path is this type's resource path with ".js" appended. It is included
            // together with the diff_match_patch resource.
            this.IncludeClientResource(new JavascriptResource(typeof(PendingDiffsPage).GetResourcePath() + ".js", WebResources.diff_match_patch_js));

            // The pre element's ClientID is passed to the script as ResultElementId.
            var ctlDiffs = new Pre { ID = "ctlDiffs", Class = "diffs" };
            var configVersion = this.getConfigVersion.Value;

            this.Title = "Pending Changes for " + configVersion.Instance_Name;

            this.MainContent.Add(ctlDiffs);

            this.HeadContent.Add(
                new StyleBlock("body { background-color: #fff; margin: 5px; }"),
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Emits a call of the form `BmPendingDiffsPage_Init({...});`, with the object
                    // serialized as JSON. Null file bytes are sent as empty EarlierText.
                    w.Write("BmPendingDiffsPage_Init(");
                    JavaScript.WriteJson(
                        w,
                        new
                        {
                            ResultElementId = ctlDiffs.ClientID,
                            InstanceName = this.InstanceName,
                            EarlierText = UTF8Encoding.GetString(configVersion.File_Bytes ?? new byte[0])
                        }
                    );
                    w.Write(");");
                })
            );
        }
    }
}
