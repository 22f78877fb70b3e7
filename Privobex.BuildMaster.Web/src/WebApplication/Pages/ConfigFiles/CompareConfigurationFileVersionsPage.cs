/*
 * Renders a modal page for picking two instance-and-version pairs of one configuration file and
 * returns the text differences between them. The constructor sets up lazy accessors that share a
 * single database call, so the file record, its instances, its versions and the modified-instance
 * rows are fetched at most once per page object, and only when first read. CreateChildControls
 * keeps only the instances the user may view, builds the selection controls and an output block,
 * and writes an Init call that passes their client IDs, the version list and the URL of
 * GetDifferences to the page script. GetDifferences reads posted form fields, checks permission
 * for each chosen version, diffs the two texts (optionally expanded through GetConfigText) and
 * writes HTML-encoded segments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Files;
using static Privobex.BuildMaster.Util.Files;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.Security;
using static Privobex.PrivobexLib;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Div = Privobex.Web.Controls.SimpleHtml.Div;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage]
    [PageTitle("Compare Configuration File Versions")]
    [CanonicalUrl("/applications/configuration-files/compare")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Config_Summary)]
    internal sealed class CompareConfigurationFileVersionsPage : BuildMasterPage, ISecuredByApplication
    {
        public CompareConfigurationFileVersionsPage()
        {
            // All four lazies below capture this one Lazy, so the stored procedure runs once
            // however many of them are read. Deferring the call matters because
            // ConfigurationFileId is a property that can only be set after the constructor has
            // run; calling the database here would query ID zero.
            var getConfigInfo = new Lazy<ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, Privobex.Data.YNIndicator.Yes));

            // First() throws InvalidOperationException when no file row comes back for the ID.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            this.getInstances = new Lazy<IEnumerable<ConfigurationFileInstances_Extended>>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended);
            this.getVersions = new Lazy<IEnumerable<ConfigurationFileVersions_Combined>>(() => getConfigInfo.Value.ConfigurationFileVersions_Combined);
            this.getModifiedInstances = new Lazy<IEnumerable<ConfigurationFileVersions_ModifiedInstances>>(() => getConfigInfo.Value.ConfigurationFileVersions_ModifiedInstances);
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string SourceInstanceName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? SourceVersion { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string TargetInstanceName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? TargetVersion { get; set; }

        /// <summary>
        /// Reading this triggers the shared database call, so the application-level check always
        /// uses the application of the requested file.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        /// <summary>
        /// Argument names match the QueryStringArgument properties above, so a URL built here opens
        /// the page with those instances and versions preselected.
        /// </summary>
        public static string BuildUrl(int configurationFileId, string sourceInstanceName = null, int? sourceVersion = null, string targetInstanceName = null, int? targetVersion = null)
        {
            return BuildBaseUrl<CompareConfigurationFileVersionsPage>(
                Arg("ConfigurationFileId", configurationFileId),
                Arg("SourceInstanceName", sourceInstanceName),
                Arg("SourceVersion", sourceVersion),
                Arg("TargetInstanceName", targetInstanceName),
                Arg("TargetVersion", targetVersion)
            );
        }

        protected override void CreateChildControls()
        {
            // Each instance is checked against its own application and environment, so both
            // instance lists show only instances the user may view.
            var instances = this.getInstances.Value
                .Where(i => WebUserContext.CanPerformTask(BuildMasterSecuredTask.Config_Summary, applicationId: i.Application_Id, environmentId: i.Environment_Id))
                .Select(i => i.Instance_Name)
                .ToList();

            // GroupJoin pairs each version with the instances that modified it, giving an empty
            // sequence when there are none, then sorts newest first. For example, version 3 yields
            // value "3", text "3: " plus its formatted UTC creation date, and the names of its
            // modifying instances.
            var versions = this.getVersions.Value
                .GroupJoin(this.getModifiedInstances.Value, v => v.Version_Number, i => i.Version_Number, (v, modifiedInstances) => new { v, modifiedInstances })
                .OrderByDescending(a => a.v.Version_Number)
                .Select(a => new { value = a.v.Version_Number.ToString(), text = a.v.Version_Number + ": " + a.v.Version_CreatedOn_Date.FormatUtcDateTime(DateTimeFormat.Default), instancesWithVersion = a.modifiedInstances.Select(i => i.Instance_Name) })
                .ToList();

            var ddlInstance1 = new SelectList
            {
                ID = "ddlInstance1"
            };
            ddlInstance1.Items.AddRange(instances.Select(i => new SelectListItem(i, i)));
            if (!string.IsNullOrEmpty(this.SourceInstanceName))
                ddlInstance1.SelectedValue = this.SourceInstanceName;

            // Despite the ddl prefix, the version controls are hidden fields. Only their initial
            // values come from the query string, and the version list itself goes to the script in
            // the Init JSON.
            var ddlVersion1 = new HiddenField
            {
                ID = "ddlVersion1"
            };
            if (this.SourceVersion != null)
                ddlVersion1.Value = this.SourceVersion.ToString();

            var ddlInstance2 = new SelectList
            {
                ID = "ddlInstance2"
            };
            ddlInstance2.Items.AddRange(instances.Select(i => new SelectListItem(i, i)));
            if (!string.IsNullOrEmpty(this.TargetInstanceName))
                ddlInstance2.SelectedValue = this.TargetInstanceName;

            var ddlVersion2 = new HiddenField
            {
                ID = "ddlVersion2"
            };
            if (this.TargetVersion != null)
                ddlVersion2.Value = this.TargetVersion.ToString();

            var chkApplyTemplates = new CheckBox
            {
                ID = "chkApplyTemplates",
                Text = "Apply templates and variables"
            };

            var txtDiffs = new Pre
            {
                ID = "txtDiffs",
                Class = "diffs"
            };

            // Groups the instance 1 and version 1 controls on the left, the instance 2 and version
            // 2 controls on the right, and the template checkbox at the bottom, with the diff
            // output block after the group.
            this.MainContent.Add(
                new Div(
                    new Div(
                        new Div(new Span("Instance 1:") { Class = "label" }, ddlInstance1),
                        new Div(new Span("Version 1:") { Class = "label" }, ddlVersion1)
                    )
                    {
                        Class = "left"
                    },
                    new Div(
                        new Div(new Span("Instance 2:") { Class = "label" }, ddlInstance2),
                        new Div(new Span("Version 2:") { Class = "label" }, ddlVersion2)
                    )
                    {
                        Class = "right"
                    },
                    new Div(chkApplyTemplates)
                    {
                        Class = "bottom"
                    }
                )
                {
                    Class = "diff-controls",
                    IsIdRequired = false
                },
                txtDiffs
            );

            this.IncludeClientResource(
                new StylesheetResource("/Resources/StyleSheets/ConfigFileDiffs.css")
            );

            // The script path is the page's full type name with the BuildMasterHttpModule
            // namespace and the following dot removed and the remaining dots turned into slashes.
            // This relies on the page namespace starting with that module namespace; otherwise
            // Substring cuts the wrong text or throws.
            this.IncludeClientResource(
                new JavascriptResource("/resources/mapped/" + typeof(CompareConfigurationFileVersionsPage).FullName.Substring(typeof(BuildMasterHttpModule).Namespace.Length + 1).Replace('.', '/') + ".js")
            );

            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Wrapped in a jQuery document-ready delegate, this emits
                    // CompareConfigurationFileVersionsPage.Init({...}); where the object holds the
                    // handler URL, the file ID, the control client IDs and the versions.
                    w.Write("CompareConfigurationFileVersionsPage.Init(");
                    JavaScript.WriteJson(
                        w,
                        new
                        {
                            getDiffsUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(GetDifferences),
                            configId = this.ConfigurationFileId,
                            ddlInstance1 = ddlInstance1.ClientID,
                            ddlVersion1 = ddlVersion1.ClientID,
                            ddlInstance2 = ddlInstance2.ClientID,
                            ddlVersion2 = ddlVersion2.ClientID,
                            chkApplyTemplates = chkApplyTemplates.ClientID,
                            txtDiffs = txtDiffs.ClientID,
                            versions
                        }
                    );
                    w.Write(");");
                })
            );
        }

        /// <summary>
        /// Static handler reached through the URL from GetProcessRequestDelegateUrl. The
        /// Config_Summary check is done below for each requested version's own application and
        /// environment.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void GetDifferences(HttpContext context)
        {
            // int.Parse throws FormatException when a numeric field is missing or not a number.
            // configId is read again for the second side, so both sides always use the same file.
            var config1Id = int.Parse(context.Request.Form["configId"]);
            var config1InstanceName = context.Request.Form["instance1"];
            var config1Version = int.Parse(context.Request.Form["version1"]);

            // First() throws when no version row matches. The permission check uses the version's
            // own application and environment, so an instance hidden from the user's lists is
            // still refused if it is posted.
            var config1 = new DB.Context(false).ConfigurationFiles_GetConfigurationFileVersion(config1Id, config1InstanceName, config1Version).First();
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Config_Summary, applicationId: config1.Application_Id, environmentId: config1.Environment_Id))
                throw new SecurityException();


            var config2Id = int.Parse(context.Request.Form["configId"]);
            var config2InstanceName = context.Request.Form["instance2"];
            var config2Version = int.Parse(context.Request.Form["version2"]);

            var config2 = new DB.Context(false).ConfigurationFiles_GetConfigurationFileVersion(config2Id, config2InstanceName, config2Version).First();
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Config_Summary, applicationId: config2.Application_Id, environmentId: config2.Environment_Id))
                throw new SecurityException();


            // True only when the field parses as "true" in any letter case. A missing field or a
            // value such as "on" yields false.
            var applyTemplates = bool.TryParse(context.Request.Form["applyTemplates"], out bool v) && v;

            // Without templates, the stored bytes are decoded as UTF-8 as they are; with
            // templates, each side is rendered through the deployer first.
            var differences = Diff.FindDifferences(
                applyTemplates ? GetConfigText(config1) : System.Text.Encoding.UTF8.GetString(config1.File_Bytes),
                applyTemplates ? GetConfigText(config2) : System.Text.Encoding.UTF8.GetString(config2.File_Bytes)
            );

            context.Response.ContentType = "text/html";
            var writer = context.Response.Output;
            // Every segment's text is HTML-encoded. Deleted and inserted segments are wrapped in
            // spans with classes the stylesheet can target, and unchanged text is written bare.
            foreach (var diff in differences)
            {
                if (diff.DifferenceType == TextDifferenceType.Delete)
                {
                    writer.Write("<span class=\"delete\">");
                    writer.Write(HttpUtility.HtmlEncode(diff.Text));
                    writer.Write("</span>");
                }
                else if (diff.DifferenceType == TextDifferenceType.Insert)
                {
                    writer.Write("<span class=\"insert\">");
                    writer.Write(HttpUtility.HtmlEncode(diff.Text));
                    writer.Write("</span>");
                }
                else
                {
                    writer.Write(HttpUtility.HtmlEncode(diff.Text));
                }
            }
        }

        /// <summary>
        /// Renders one stored version as it would be deployed. A deployer is aimed at the exact
        /// file, instance and version, and a context is built from that version's application
        /// group, application, deployable and environment to evaluate variables against.
        /// </summary>
        private static string GetConfigText(ConfigurationFileVersions_Extended config)
        {
            var deployer = new ConfigurationFileDeployer(
                new ConfigurationFileDeploymentOptions
                {
                    ConfigurationFileId = config.ConfigurationFile_Id,
                    InstanceName = config.Instance_Name,
                    VersionNumber = config.Version_Number
                }
            );

            var context = new SimpleBuildMasterContext(
                applicationGroupId: config.ApplicationGroup_Id,
                applicationId: config.Application_Id,
                deployableId: config.Deployable_Id,
                environmentId: config.Environment_Id
            );

            using (var writer = new StringWriter())
            {
                // The handler is synchronous, so the asynchronous write is waited on in place.
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException.
                deployer.WriteAsync(context, new BuildMasterVariableEvaluationContext(context), writer).GetAwaiter().GetResult();
                writer.Flush();
                return writer.ToString();
            }
        }

        /// <summary>
        /// These fields are assigned in the constructor, and each is a view over the same single
        /// configuration-file query.
        /// </summary>
        private Lazy<ConfigurationFiles_Extended> getConfigFile;
        private Lazy<IEnumerable<ConfigurationFileInstances_Extended>> getInstances;
        private Lazy<IEnumerable<ConfigurationFileVersions_Combined>> getVersions;
        private Lazy<IEnumerable<ConfigurationFileVersions_ModifiedInstances>> getModifiedInstances;
    }
}
