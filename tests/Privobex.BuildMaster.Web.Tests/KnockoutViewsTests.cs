using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Rafts;
using Privobex.Serialization;
using System.Text.RegularExpressions;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The screens drawn by KnockoutContainer (administration and application work): each page as the program routes
    /// it (as <see cref="ControlsOnPagesTests"/> does) writes its embedded template and starts its script with its model.
    /// </summary>
    public class KnockoutViewsTests
    {
        private static string Get(string url) => ControlsOnPagesTests.Render(url);

        [Fact]
        public void AllSettingsPage_ListsEverySettingInItsTemplate()
        {
            var html = Get("/administration/all-settings");

            Assert.Contains("<div class=\"all-settings\">", html);
            Assert.Contains("data-bind=\"click: $parent.save\"", html);
            Assert.Matches("AdvancedSettingsPage.Init\\(\\{\"OverviewUrl\":\"/administration\".*\"name\":\"Retention.KeepLastSystemExecutionCount\"", html);
        }

        /// <summary>The stored policy's yes/no flags reach the editor as Booleans.</summary>
        [Fact]
        public void RetentionPolicyEditor_OpensTheStoredPolicy()
        {
            var name = "keep-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var id = DB.RetentionPolicies_CreateOrUpdateRetentionPolicy(name, "B", null, null, false, true, null, null, null, 10, null, null, null, null, true);

            var html = Get("/administration/retention/edit?RetentionPolicyId=" + id);

            Assert.Contains("<div class=\"retention-policy-editor\">", html);
            Assert.Contains("BmCreateOrEditRetentionPolicyPage({\"ProcessPageUrl\":", html);
            Assert.Contains("\"Policy\":{\"Active_Indicator\":true,", html);
            Assert.Contains("\"PurgeIn_OnlyRejectedBuilds_Indicator\":true,", html);
            Assert.Contains("\"RetentionPolicy_Name\":\"" + name + "\"", html);
        }

        [Fact]
        public void PrivilegePages_ListThePrivilegesAndOfferTheRolesToGrant()
        {
            var list = Get("/administration/security/privileges");
            Assert.Contains("<div class=\"privileges-overview\">", list);
            Assert.Contains("BmPrivilegesOverviewPage.Init({\"initialData\":[", list);
            Assert.Contains("\"Principal\":\"Administrators\",\"Role\":\"Administer\"", list);

            var add = Get("/administration/security/privileges/add");
            Assert.Contains("<div class=\"add-privilege\">", add);
            Assert.Matches("AddPrivilegePage.Init\\(\\{\"allRolesById\":\\{.*\"\\d+\":\\{\"Item1\":\"Administer\"", add);
            Assert.Contains("\"finalTaskId\":\"ctlTasks\"", add);

            var appId = DB.Applications_CreateApplication("priv-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var app = Get("/applications/" + appId + "/privileges/add");
            Assert.Contains("<div class=\"application-add-privilege\">", app);
            Assert.Contains("ApplicationAddPrivilegePage.Init({\"roles\":{", app);
        }

        [Fact]
        public void ExtensionPages_ListTheLoadedExtensionsAndTheInstallStatus()
        {
            var html = Get("/administration/extensions");
            Assert.Contains("<div class=\"extensions-overview\">", html);
            Assert.Contains("\"name\":\"BuildMasterExtensions\"", html);
            Assert.Contains("href: '/administration/extensions/extension?ExtensionName=' + encodeURIComponent(name)", html);

            var status = Get("/administration/extensions/install/status");
            Assert.Contains("<div class=\"install-extensions-status\">", status);
            Assert.Contains("InstallExtensionsStatusPage.Init({\"statusUrl\":\"/0x44/", status);
        }

        [Fact]
        public void ServiceMonitorPage_PollsTheServiceStatus()
        {
            var html = Get("/administration/service-status");

            Assert.Contains("<div class=\"service-monitor\">", html);
            Assert.Contains("BmServiceMonitorPage({\"statusUrl\":\"/0x44/", html);
            Assert.Contains("GetServiceStatus?sessionId=", html);
        }

        [Fact]
        public void ResequenceEnvironmentsPage_DrawsTheEnvironmentTree()
        {
            var name = "env-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DB.Environments_CreateOrUpdateEnvironment(name, null, null, null, null);

            var html = Get("/administration/environments/resequence");

            Assert.Contains("<div class=\"resequence-environments\">", html);
            Assert.Matches("ResequenceEnvironmentsPage.Init\\(\\{\"tree\":\\{\"id\":null,\"name\":\"ROOT\",\"children\":\\[.*\"name\":\"" + name + "\"", html);
            Assert.Contains("\"hiddenFieldId\":\"environment-tree-data\"", html);
        }

        [Fact]
        public void CreateOrEditVariablePage_WritesItsEditorAndStartsItWithTheVariableToCreate()
        {
            var appId = DB.Applications_CreateApplication("knockout-var-" + Guid.NewGuid().ToString("N").Substring(0, 8));

            var html = Get("/variables/edit?DefaultVariableName=Greeting&ApplicationId=" + appId);

            Assert.Contains("<div class=\"bm-variable-editor\">", html);
            Assert.Contains("src=\"/pages/variables/createoreditvariablepage.cs.js?", html);
            Assert.Matches("CreateOrEditVariablePage\\.Init\\(\\{\"data\":\\{[^}]*\"name\":\"Greeting\"[^}]*\"applicationId\":" + appId + ",", html);
            Assert.Contains("\"hiddenFieldName\":\"ctlJsonResult\",\"hideScope\":false,\"appContext\":true", html);
        }

        /// <summary>A list variable opens with its @ prefix, from which the save takes its type (without it, saving made it a text one).</summary>
        [Fact]
        public void CreateOrEditVariablePage_OpensAListVariableWithItsPrefix()
        {
            var appId = DB.Applications_CreateApplication("knockout-list-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var id = DB.Variables_CreateOrUpdateVariable("Hosts", "V", PrivobexLib.UTF8Encoding.GetBytes("@(a, b)"), Application_Id: appId).Value;

            var html = Get("/variables/edit?VariableId=" + id);

            Assert.Contains("\"name\":\"@Hosts\"", html);
        }

        /// <summary>The editors' fields are named after their place in the page, the same on the postback that reads them.</summary>
        [Fact]
        public void EditReleaseTemplatePage_StartsTheVariableEditorsAndTheDeployablesPickerOnTheirOwnFields()
        {
            var app = "knockout-app-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DB.Applications_CreateApplication(app);
            ApplicationCache.Invalidate();
            var templateId = RaftItemId.Parse("Default::" + app + "::ReleaseTemplate::Default");
            RaftItems.WriteItem(templateId, "{\"Name\":\"Default\",\"BuildVariables\":[{\"Name\":\"Color\",\"ListValues\":[\"red\",\"blue\"]}]}");
            var url = "/release-templates/edit?ReleaseTemplateId=" + Uri.EscapeDataString(templateId.ToString());

            var html = Get(url);

            Assert.Contains("<div class=\"bm-template-variable-editor\">", html);
            Assert.Contains("<div class=\"bm-release-deployables-picker\">", html);
            var editors = Regex.Matches(html, "TemplateVariableEditor\\.Init\\(\\{\"varListId\":\"([^\"]+)\",\"variables\":(\\[[^\\]]*\\])");
            Assert.Equal(3, editors.Count);
            Assert.Contains("\"Name\":\"Color\"", editors[1].Groups[2].Value);
            Assert.Contains("<div id=\"" + editors[1].Groups[1].Value + "\">", html);
            var field = Regex.Match(html, "ReleaseDeployablesPicker\\.Init\\(\\{[^}]*\"hiddenStateField\":\"#([^\"]+)\"").Groups[1].Value;
            Assert.Contains("<input id=\"" + field + "\" type=\"hidden\" name=\"" + field + "\" />", html);

            var again = Get(url);
            Assert.Contains("\"varListId\":\"" + editors[1].Groups[1].Value + "\"", again);
            Assert.Contains("\"hiddenStateField\":\"#" + field + "\"", again);
        }

        [Fact]
        public void EditConfigurationFilePage_StartsTheEditorWithEachInstanceText()
        {
            var appId = DB.Applications_CreateApplication("knockout-cf-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "web.config", null, null).Value;
            DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Testing", null, false, null, null, null);

            var html = Get("/applications/configuration-files/edit?ConfigurationFileId=" + fileId);

            Assert.Contains("<div class=\"bm-edit-configuration-file\">", html);
            Assert.Matches("BmInitializeEditConfigurationFilePage\\(\\{\"ConfigurationFileId\":" + fileId + ",[^<]*\"Instances\":\\[\\{\"Name\":\"Testing\",\"Contents\":\"\"", html);
            Assert.Contains("\"SaveConfigFileUrl\":\"/0x44/Privobex.BuildMaster.Web/Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles.EditConfigurationFilePage/SaveConfigFile\"", html);
        }

        [Fact]
        public void ApplicationBasicSettingsPage_StartsTheMarkdownPreviewInItsTabs()
        {
            var appId = DB.Applications_CreateApplication("knockout-md-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            ApplicationCache.Invalidate();

            var html = Get("/applications/" + appId + "/settings/basic");

            Assert.Contains("<span class=\"bm-markdown-text-input\" data-bind=\"text: message\"></span>", html);
            var tabs = Regex.Match(html, "SimpleTabs\\.Init\\(\\{\"selector\":\"#([^\"]+)\"\\}\\)").Groups[1].Value;
            Assert.Contains("<div id=\"" + tabs + "\">", html);
            Assert.Matches("MarkdownTextInput\\.Init\\(\\{\"GetPreviewUrl\":\"[^\"]+/GetPreview\",\"InputId\":null,\"PreviewHostId\":\"" + tabs + "_", html);
        }

        [Fact]
        public void ExecutionInProgressPage_StartsFollowingTheExecution()
        {
            var id = DB.Executions_CreateManualExecution("Migrate Variables", Persistence.SerializeToPersistedObjectXml(new MigrateVariablesExecution())).Value;

            var html = Get("/executions/execution-in-progress?ExecutionId=" + id);

            Assert.Contains("<div class=\"bm-execution-in-progress\">", html);
            Assert.Matches("ExecutionInProgressPage\\.Init\\(\\{[^<]*\"Executions\":\\[\\{\"Id\":" + id + ",", html);
            Assert.Matches("ExecutionInProgressPage\\.Init\\(\\{[^<]*\"InitialExecutionId\":" + id + ",\"UpdateUrl\":\"/0x44/Privobex.BuildMaster.Web/[^\"]+/GetProgress\"", html);
        }
    }
}
