using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// The administration screens drawn by KnockoutContainer: each page as the program routes it (as
    /// <see cref="ControlsOnPagesTests"/> does) writes its embedded template and starts its script with its model.
    /// </summary>
    public class KnockoutViewsTests
    {
        private static readonly PageFreeHandler Pages = new PageFreeHandler(System.Reflection.Assembly.Load("Privobex.BuildMaster.Web"));

        private static string Get(string url)
        {
            BuildMasterSdkConfig.Initialize(); // as the module's first request does
            var html = PageHost.Run(null, "GET", url, null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);
            Assert.True(status == 200, status + ": " + html);
            return html;
        }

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
    }
}
