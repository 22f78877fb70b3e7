/*
 * Shows a modal page where a user picks two instance and version pairs of one configuration file
 * and views a text diff between them. The constructor sets up lazy loaders that share one database
 * call keyed by the query-string ConfigurationFileId. CreateChildControls builds two instance
 * lists filtered by permission, two hidden version fields, a template checkbox and an output
 * block, then emits a script Init call with their client IDs, the version list and a delegate URL
 * for GetDifferences. GetDifferences reads the posted form fields, loads each version, checks view
 * permission for each, optionally renders it through GetConfigText, and writes HTML-encoded text
 * marking deletions and insertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Files;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Util.Files;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    [ModalPage]
    [PageTitle("Compare Configuration File Versions")]
    [CanonicalUrl("/applications/configuration-files/compare")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewConfigurationFile)]
    internal sealed class CompareConfigurationFileVersionsPage : BuildMasterPage, IScopedByApplication
    {
        /// <summary>
        /// The four lazy fields all read from the shared getConfigInfo loader, so the stored
        /// procedure runs once, on the first Value access, and its result sets are reused
        /// afterwards.
        /// </summary>
        private readonly Lazy<ConfigurationFiles_Extended> getConfigFile;
        private readonly Lazy<IEnumerable<ConfigurationFileInstances_Extended>> getInstances;
        private readonly Lazy<IEnumerable<ConfigurationFileVersions_Combined>> getVersions;
        private readonly Lazy<IEnumerable<ConfigurationFileVersions_ModifiedInstances>> getModifiedInstances;

        public CompareConfigurationFileVersionsPage()
        {
            // The lambda reads ConfigurationFileId when it first runs, not at construction, so the
            // query-string argument must already be bound before any lazy Value is read.
            var getConfigInfo =
                new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(
                    () => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, Domains.YN.Yes));

            // First throws InvalidOperationException when the procedure returns no configuration
            // file row for the id.
            getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            getInstances = new Lazy<IEnumerable<ConfigurationFileInstances_Extended>>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended);
            getVersions = new Lazy<IEnumerable<ConfigurationFileVersions_Combined>>(() => getConfigInfo.Value.ConfigurationFileVersions_Combined);
            getModifiedInstances = new Lazy<IEnumerable<ConfigurationFileVersions_ModifiedInstances>>(() => getConfigInfo.Value.ConfigurationFileVersions_ModifiedInstances);
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string SourceInstanceName { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? SourceVersion { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string TargetInstanceName{ get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? TargetVersion{ get; set; }

        /// <summary>
        /// Reading the application scope forces the database load, so scoping cannot happen before
        /// the query string is bound.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        /// <summary>
        /// The argument names come from nameof on the bound properties, so each one maps back onto
        /// its QueryStringArgument. For example, BuildUrl(5, "web01", 3) fills the file id, source
        /// instance and source version, and leaves the target arguments null.
        /// </summary>
        public static string BuildUrl(
            int configurationFileId,
            string sourceInstanceName = null,
            int? sourceVersion = null,
            string targetInstanceName = null,
            int? targetVersion = null)
        {
            return BuildMasterPage.BuildBaseUrl<CompareConfigurationFileVersionsPage>(
                PrivobexPageBase.Arg(nameof(ConfigurationFileId), configurationFileId),
                PrivobexPageBase.Arg(nameof(SourceInstanceName), sourceInstanceName),
                PrivobexPageBase.Arg(nameof(SourceVersion), sourceVersion),
                PrivobexPageBase.Arg(nameof(TargetInstanceName), targetInstanceName),
                PrivobexPageBase.Arg(nameof(TargetVersion), targetVersion)
            );
        }

        protected override void CreateChildControls()
        {
            // Only instance names whose application and environment permit ViewConfigurationFile
            // for the current user are listed. Other instances of the file are left out of both
            // lists.
            var instances = this.getInstances.Value.Where(i => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewConfigurationFile, applicationId: i.Application_Id, environmentId: i.Environment_Id)).Select(i => i.Instance_Name).ToList();
            // GroupJoin pairs each version with the modified-instance rows that have the same
            // version number. A version with no such rows still appears, with an empty instances
            // sequence. The list is sorted newest first, so version 7 precedes 6 and shows as "7:
            // " followed by its full UTC creation date and time.
            var versions = this.getVersions.Value.GroupJoin(
                this.getModifiedInstances.Value,
                v => v.Version_Number,
                i => i.Version_Number,
                (v, modifiedInstances) => new { v, modifiedInstances }
            ).OrderByDescending(a => a.v.Version_Number).Select(a => new
            {
                value = a.v.Version_Number.ToString(),
                displayText = a.v.Version_Number + ": " + a.v.Version_CreatedOn_Date.FormatUtcDateTime(DateTimeFormat.FullDateAndTime),
                instances = a.modifiedInstances.Select(i => i.Instance_Name)
            }).ToList();

            // Both instance lists get the same permitted names. A selection is applied only when
            // the query string supplied a non-empty name.
            var cblInstance1 = new SelectList { ID = "ddlInstance1" };
            cblInstance1.Items.AddRange(instances.Select(i => new SelectListItem(i, i)));
            if (!string.IsNullOrEmpty(this.SourceInstanceName))
                cblInstance1.SelectedValue = this.SourceInstanceName;

            // The version is held in a hidden field rather than a list. It gets a value only when
            // the query string supplies one, and otherwise stays empty.
            var cblVersion1 = new HiddenField { ID = "ddlVersion1" };
            if (this.SourceVersion != null)
                cblVersion1.Value = this.SourceVersion.ToString();

            var cblInstance2 = new SelectList { ID = "ddlInstance2" };
            cblInstance2.Items.AddRange(instances.Select(i => new SelectListItem(i, i)));
            if (!string.IsNullOrEmpty(this.TargetInstanceName))
                cblInstance2.SelectedValue = this.TargetInstanceName;

            var cblVersion2 = new HiddenField { ID = "ddlVersion2" };
            if (this.TargetVersion != null)
                cblVersion2.Value = this.TargetVersion.ToString();

            // Using nameof for the ID makes the control ID match the variable name,
            // "chkApplyTemplates".
            CheckBox chkApplyTemplates = new CheckBox { ID = nameof(chkApplyTemplates), Text = "Apply templates and variables" };

            Pre txtDiffs = new Pre { ID = nameof(txtDiffs), Class = "diffs" };

            this.MainContent.Add(
                new Div
                {
                    Class = "diff-controls",
                    IsIdRequired = false,
                    Children =
                    {
                        new Div
                        {
                            Class = "left",
                            Children =
                            {
                                new Div { Children = { new Span("Instance 1:") { Class = "label" }, cblInstance1 } },
                                new Div { Children = { new Span("Version 1:") { Class = "label" }, cblVersion1 } }
                            }
                        },
                        new Div
                        {
                            Class = "right",
                            Children =
                            {
                                new Div { Children = { new Span("Instance 2:") { Class = "label" }, cblInstance2 } },
                                new Div { Children = { new Span("Version 2:") { Class = "label" }, cblVersion2 } }
                            }
                        },
                        new Div
                        {
                            Class="bottom",
                            Children = { chkApplyTemplates }
                        }
                    }
                },
                txtDiffs
            );
            
            // The stylesheet supplies the styling for the diff output and controls.
            this.IncludeClientResource(new StylesheetResource("/Resources/StyleSheets/ConfigFileDiffs.css"));
            // The script path comes from the page's full type name. It strips the namespace of
            // BuildMasterHttpModule plus the following dot, then turns dots into slashes. If that
            // namespace were "Privobex.BuildMaster.Web", the path would be
            // /resources/mapped/WebApplication/Pages/Applications/Configuration/CompareConfigurationFileVersionsPage.js.
            // The page type must sit inside that namespace for the Substring to cut at the right
            // place.
            this.IncludeClientResource(new JavascriptResource("/resources/mapped/" + typeof(CompareConfigurationFileVersionsPage).FullName.Substring(typeof(BuildMasterHttpModule).Namespace.Length + 1).Replace('.', '/') + ".js"));

            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // The emitted call passes one JSON object to the page script. It holds the
                    // delegate URL, the file id, the client IDs of every control and the version
                    // list, so the script can find the controls and post to GetDifferences.
                    w.Write("CompareConfigurationFileVersionsPage.Init(");
                    JavaScript.WriteJson(
                        w,
                        new
                        {
                            delegateUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(GetDifferences),
                            configId = this.ConfigurationFileId,
                            instance1 = cblInstance1.ClientID,
                            version1 = cblVersion1.ClientID,
                            instance2 = cblInstance2.ClientID,
                            version2 = cblVersion2.ClientID,
                            applyTemplates = chkApplyTemplates.ClientID,
                            txtDifferences = txtDiffs.ClientID,
                            versions = versions.ToArray()
                        }
                    );
                    w.Write(");");
                })
            );
        }

        /// <summary>
        /// The method is static and builds no page, so everything comes from the posted form.
        /// Because task validation is manual, the two permission checks below are the only ones
        /// made.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void GetDifferences(HttpContext context)
        {
            // int.Parse throws when configId or version1 is missing or not numeric, and First
            // throws when no matching version row exists.
            var configFile1 = new DB.Context(false).ConfigurationFiles_GetConfigurationFileVersion(
                int.Parse(context.Request.Form["configId"]),
                context.Request.Form["instance1"],
                int.Parse(context.Request.Form["version1"])
            ).First();
            // Permission is checked against the application and environment of the loaded row,
            // because the posted instance name is not limited to the names listed on the page.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewConfigurationFile, applicationId: configFile1.Application_Id, environmentId: configFile1.Environment_Id))
                throw new SecurityException();

            var configFile2 = new DB.Context(false).ConfigurationFiles_GetConfigurationFileVersion(
                int.Parse(context.Request.Form["configId"]),
                context.Request.Form["instance2"],
                int.Parse(context.Request.Form["version2"])
            ).First();
            // The second version gets the same check against its own application and environment.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewConfigurationFile, applicationId: configFile2.Application_Id, environmentId: configFile2.Environment_Id))
                throw new SecurityException();

            // The checkbox value decides below whether each version is rendered through the
            // deployer or used as stored.
            bool applyTemplates = Bool.ParseF(context.Request.Form["applyTemplates"]);

            // Without templates, the stored bytes are decoded as UTF-8 exactly as saved. With
            // templates, GetConfigText produces the deployed form of the file.
            var config1 = applyTemplates ? GetConfigText(configFile1) : global::System.Text.Encoding.UTF8.GetString(configFile1.File_Bytes);
            var config2 = applyTemplates ? GetConfigText(configFile2) : global::System.Text.Encoding.UTF8.GetString(configFile2.File_Bytes);

            // The response is an HTML fragment. It is written straight to the response output, not
            // built as a page.
            context.Response.ContentType = "text/html";
            var writer = context.Response.Output;
            // Differences are written in the order returned. Text deleted from the first file is
            // wrapped in a delete span, text added in the second in an insert span, and shared
            // text is written plainly. Every piece is HTML-encoded, so "a<b" is sent as "a&lt;b"
            // and file content cannot add markup to the output.
            foreach (var difference in Diff.FindDifferences(config1, config2))
            {
                if (difference.DifferenceType == TextDifferenceType.DeletedFromFile1)
                {
                    writer.Write("<span class=\"delete\">");
                    writer.Write(HttpUtility.HtmlEncode(difference.Text));
                    writer.Write("</span>");
                }
                else if (difference.DifferenceType == TextDifferenceType.AddedInFile2)
                {
                    writer.Write("<span class=\"insert\">");
                    writer.Write(HttpUtility.HtmlEncode(difference.Text));
                    writer.Write("</span>");
                }
                else
                {
                    writer.Write(HttpUtility.HtmlEncode(difference.Text));
                }
            }
        }

        /// <summary>
        /// Builds deployment options for the given file, instance and version and lets the deployer
        /// write the result into a string. The build context carries the version's application
        /// group, application, deployable and environment, and passes null for every other field.
        /// </summary>
        private static string GetConfigText(ConfigurationFileVersions_Extended config)
        {
            var options = new ConfigurationFileDeploymentOptions
            {
                ConfigurationFileId = config.ConfigurationFile_Id,
                InstanceName = config.Instance_Name,
                VersionNumber = config.Version_Number
            };

            var deployer = new ConfigurationFileDeployer(options);
            using (var writer = new StringWriter())
            {
                deployer.Write(new Extensibility.SimpleBuildMasterContext(config.ApplicationGroup_Id, config.Application_Id, targetId: null, targetType: null, deployableId: config.Deployable_Id, releaseNumber: null, environmentId: config.Environment_Id, sourceEnvironmentId: null, buildNumber: null, executionId: null), writer);
                writer.Flush();
                // The returned string is the whole deployer output, which then feeds the diff in
                // place of the raw bytes.
                return writer.ToString();
            }
        }
    }
}
