/*
 * Renders a popup page for editing one configuration file, and serves two Ajax handlers that save
 * instance text and reactivate an instance. The page loads the file and its instances once, keeps
 * only the instances the user may manage, and splits them into instances and templates. It passes
 * these to the client-side Knockout entry point along with the action URLs. SaveConfigFile
 * compares posted text with stored text line by line and writes all changed instances as new
 * versions in one XML batch. RestoreConfigFileInstance sets a named instance back to active.
 */
using System;
using Privobex.BuildMaster.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.DB.Outputs;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Data;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
#pragma warning disable BM8001, CS0436

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [CanonicalUrl("/applications/configuration-files/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageConfigurationFiles)]
    internal sealed class EditConfigurationFilePage : BuildMasterPage, ISecuredByApplication
    {
        /// <summary>
        /// Both lazies share one `getConfigInfo` query, so the database is hit at most once per
        /// page instance.
        /// </summary>
        private Lazy<ConfigurationFiles_Extended> getConfigFile;
        private Lazy<IEnumerable<ConfigurationFileInstances_Extended>> getInstances;

        public EditConfigurationFilePage()
        {
            // The lambda reads `ConfigurationFileId` only when first evaluated, which happens
            // after query-string binding. Evaluating it in the constructor would query with 0.
            var getConfigInfo = new Lazy<ConfigurationFiles_GetConfigurationFile>(() =>
                DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, YNIndicator.Yes)
            );

            // `First()` throws if the query returns no file row for the id.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            this.getInstances = new Lazy<IEnumerable<ConfigurationFileInstances_Extended>>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended);
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Reading this for the security check forces the shared query to run.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            return BuildBaseUrl<EditConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId));
        }

        protected override Privobex.Web.Controls.FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;

        protected override void CreateChildControls()
        {
            var cf = this.getConfigFile.Value;

            // This query is not materialized, so the privilege filter runs again for each
            // enumeration, once for Instances and once for Templates.
            var instances = this.getInstances.Value
                .Where(i => WebUserContext
                    .CanPerformTask(
                        BuildMasterSecuredTask.ManageConfigurationFiles,
                        applicationId: i.Application_Id,
                        environmentId: i.Environment_Id
                    )
                );

            this.Title = "Edit " + cf.FilePath_Text;

            this.IncludeClientResource(PrivobexLibWebCR.ace);
            this.IncludeClientResource(PrivobexLibWebCR.inedojq_frameddialog);

            this.IncludeClientResource(WebResources.dp_util_js);

            // `SaveConfigFileUrl` and `RestoreInstanceUrl` route to the static Ajax handlers
            // below. The instance and template lists come from the privilege-filtered set, split
            // on `Template_Indicator`.
            base.MainContent.Add(
                new KnockoutContainer(this)
                {
                    EntryPoint = "BmInitializeEditConfigurationFilePage",
                    InputArguments = new
                    {
                        this.ConfigurationFileId,
                        cf.ConfigurationFile_Name,
                        cf.FilePath_Text,
                        cf.Description_Text,
                        Instances = instances.Where(i => (bool)!i.Template_Indicator).Select(i => GetConfigInstance(i)),
                        Templates = instances.Where(i => (bool)i.Template_Indicator).Select(i => GetConfigInstance(i)),
                        CreateInstanceUrl = CreateOrEditConfigurationFileInstancePage.BuildUrl(this.ConfigurationFileId, false),
                        CreateTemplateUrl = CreateOrEditConfigurationFileInstancePage.BuildUrl(this.ConfigurationFileId, true),
                        EditUrl = CreateOrEditConfigurationFilePage.BuildUrl(null, this.ConfigurationFileId),
                        SaveUrl = SaveConfigurationFilePage.BuildUrl(this.ConfigurationFileId, null),
                        SaveConfigFileUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(SaveConfigFile),
                        DeleteUrl = DeleteConfigurationFilePage.BuildUrl(this.ConfigurationFileId),
                        RestoreInstanceUrl = DynamicHttpHandling.GetProcessRequestDelegateUrl(RestoreConfigFileInstance)
                    }
                }
            );

            this.IncludeClientResource(new StylesheetResource("/Resources/StyleSheets/ConfigFileEditor.css"));
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void RestoreConfigFileInstance(HttpContext context)
        {
            // `int.Parse` throws if the field is missing or not numeric. This handler reads
            // "configurationFileId", while SaveConfigFile reads "configFileId".
            int configurationFileId = int.Parse(context.Request.Form["configurationFileId"]);
            var instanceName = context.Request.Form["instanceName"];
            // Instance names match case-insensitively here, unlike the case-sensitive join in
            // SaveConfigFile.
            var instance = DB.ConfigurationFiles_GetConfigurationFile(configurationFileId, YNIndicator.Yes).ConfigurationFileInstances_Extended
                .FirstOrDefault(i => string.Equals(i.Instance_Name, instanceName, StringComparison.OrdinalIgnoreCase));

            if (instance == null)
                throw new InvalidOperationException("Configuration file instance not found");

            // Privileges are checked against the matched instance's own application and
            // environment, so this can only happen after the lookup.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageConfigurationFiles, applicationId: instance.Application_Id, environmentId: instance.Environment_Id);

            // Rewrites the instance with every stored field unchanged except the active indicator,
            // which is forced to Yes.
            DB.ConfigurationFiles_UpdateConfigurationFileInstance(
                instance.ConfigurationFile_Id,
                instance.Instance_Name,
                instance.Environment_Id,
                YNIndicator.Yes,
                instance.Template_Instance_Name,
                instance.TransformType_Code,
                instance.EditorType_Code
            );
        }

        /// <summary>
        /// Null file bytes become an empty string, and a null editor type falls back to PlainText.
        /// </summary>
        private static object GetConfigInstance(ConfigurationFileInstances_Extended instance)
        {
            return new
            {
                Name = instance.Instance_Name,
                Contents = PrivobexLib.UTF8Encoding.GetString(instance.LatestVersion_File_Bytes ?? new byte[0]),
                EditUrl = CreateOrEditConfigurationFileInstancePage.BuildUrl(instance.ConfigurationFile_Id, instance.Instance_Name),
                DeleteUrl = DeleteConfigurationFileInstancePage.BuildUrl(instance.ConfigurationFile_Id, instance.Instance_Name),
                EditorTypeCode = instance.EditorType_Code ?? ConfigurationFileInstanceEditorTypes.PlainText,
                Active = (bool)instance.Active_Indicator,
                TemplateName = instance.Template_Instance_Name
            };
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void SaveConfigFile(HttpContext context)
        {
            int configFileId = int.Parse(context.Request.Form["configFileId"]);

            // Reloads the file and all its instances so posted text can be compared with the
            // latest stored versions.
            var configInfo = DB.ConfigurationFiles_GetConfigurationFile(configFileId, YNIndicator.Yes);
            ConfigurationFiles_Extended configFile = configInfo.ConfigurationFiles_Extended.First();

            // extract changes to instances
            var formValues = from k in context.Request.Form.AllKeys
                             where k.StartsWith("i_") && k.Length > 2
                             select new { Name = k.Substring(2), Value = context.Request[k] };

            // Each form key "i_Name" joins to the instance named exactly "Name", case-sensitively.
            // Keys with no matching instance are dropped. Only entries whose text differs from the
            // latest version are kept, re-encoded as UTF-8.
            var changedValues = (from i in configInfo.ConfigurationFileInstances_Extended
                                 join v in formValues on i.Instance_Name equals v.Name
                                 select new { i, v })
                                .Where(a => IsTextChanged(a.i.LatestVersion_File_Bytes, a.v.Value))
                                .Select(a => new { Name = a.i.Instance_Name, EnvironmentId = a.i.Environment_Id, Data = PrivobexLib.UTF8Encoding.GetBytes(a.v.Value) })
                                .ToArray();

            // `notes` is attached to every version written. `releases` is passed unchanged to the
            // database call.
            var notes = context.Request.Form["notes"];
            var releases = context.Request.Form["releases"];

            // Stays false when nothing changed, which skips the database call rather than sending
            // an empty ConfigFiles element.
            var hadChanges = false;
            var xmlContent = new StringBuilder();
            // Builds unindented XML: one ConfigFiles root holding one Version element per changed
            // instance, with the file content in base64.
            using (var writer = XmlWriter.Create(xmlContent, new XmlWriterSettings { Indent = false }))
            {
                writer.WriteStartElement("ConfigFiles");

                foreach (var changedValue in changedValues)
                {
                    // Permission is checked per changed instance, using the file's application and
                    // that instance's environment. All checks run before any version is written.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageConfigurationFiles, applicationId: configFile.Application_Id, environmentId: changedValue.EnvironmentId);
                    hadChanges = true;
                    writer.WriteStartElement("Version");

                    writer.WriteAttributeString("Instance_Name", changedValue.Name);
                    // Blank or whitespace-only notes omit the attribute entirely.
                    if (!string.IsNullOrWhiteSpace(notes))
                        writer.WriteAttributeString("VersionNotes_Text", notes);
                    writer.WriteAttributeString("File_Bytes", Convert.ToBase64String(changedValue.Data));

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            if (hadChanges)
                DB.ConfigurationFiles_CreateConfigurationFileVersions(configFileId, xmlContent.ToString(), releases);
        }

        /// <summary>
        /// Compares line by line via `ReadLine`, so line-ending differences and one trailing
        /// newline are ignored. For example, stored "a\r\nb\r\n" and posted "a\nb" yield no change.
        /// Null bytes or null text count as empty.
        /// </summary>
        private static bool IsTextChanged(byte[] bytes, string text)
        {
            using (var oldTextStream = new SlimMemoryStream(bytes ?? new byte[0]))
            using (var oldText = new StreamReader(oldTextStream))
            using (var newText = new StringReader(text ?? string.Empty))
            {
                string oldLine = oldText.ReadLine();
                string newLine = newText.ReadLine();

                while (oldLine != null && newLine != null)
                {
                    if (oldLine != newLine)
                        return true;

                    oldLine = oldText.ReadLine();
                    newLine = newText.ReadLine();
                }

                // After the loop, at least one side is null. Both null means equal length and no
                // change. Otherwise one side has extra lines, so this returns true.
                return oldLine != newLine;
            }
        }
    }
}
