using System;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>
    /// Pages behind the licence check as the program routes them (the web assembly's page-free router, and the
    /// delegate URLs the pages link to), on the schema BUILDMASTER_POSTGRES_CONNECTION_STRING names (tests/run sets it).
    /// </summary>
    public class PagesAsRoutedTests
    {
        private static readonly PageFreeHandler Pages = new PageFreeHandler(Assembly.Load("Privobex.BuildMaster.Web"));

        static PagesAsRoutedTests()
        {
            BuildMasterSdkConfig.Initialize(); // as the module's first request does: the user context the pages check
        }

        /// <summary>The credential editor's inputs (an extension editor's) post back, and their values are saved.</summary>
        [Fact]
        public void CredentialEditor_PostedBack_SavesTheEditorsValues()
        {
            var url = "/secure-credentials/edit?Type=Privobex.Extensions.Credentials.UsernamePasswordCredentials%2cPrivobex.Sdk";
            var name = "cred-" + Guid.NewGuid().ToString("N");
            var page = AsAdmin("GET", url, null, out _);

            var form = new NameValueCollection
            {
                ["__EVENTTARGET"] = Regex.Match(HttpUtility.HtmlDecode(page), @"__doPostBack\('([^']+)'").Groups[1].Value,
                ["__EVENTARGUMENT"] = string.Empty,
                [InputAfter(page, "Credential name:")] = name,
                [InputAfter(page, "User name:")] = "alice",
                [InputAfter(page, "Password:")] = "secret"
            };
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = form[hidden.Groups[1].Value] ?? HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            AsAdmin("POST", url, form, out int status);

            Assert.Equal(200, status);
            var saved = DB.Credentials_GetCredentialByName(name).Configuration_Xml;
            Assert.Contains("UserName=\"alice\"", saved);
            Assert.Contains("Password=\"secret\"", saved);
        }

        /// <summary>An older credential of this test only, which converts into both a credential and a resource.</summary>
        [Privobex.Extensibility.ScriptAlias("FeedResource")]
        public sealed class FeedResourceCredentials : Privobex.Extensibility.Credentials.ResourceCredentials
        {
            [Privobex.Serialization.Persistent]
            public string Url { get; set; }

            public override Privobex.Documentation.RichDescription GetDescription() => new Privobex.Documentation.RichDescription(this.Url);
            public override Privobex.Extensibility.Credentials.SecureCredentials ToSecureCredentials() => new Privobex.Extensions.Credentials.UsernamePasswordCredentials { UserName = "feed" };
            public override Privobex.Extensibility.SecureResources.SecureResource ToSecureResource() => new Privobex.Extensions.SecureResources.UniversalPackageSource { ApiEndpointUrl = this.Url };
        }

        /// <summary>
        /// The legacy credential editor, opened with no application by a user granted credentials in one environment only,
        /// saves a new credential to the application picked in its application list.
        /// </summary>
        [Fact]
        public void LegacyCredentialEditor_ForAUserGrantedOneEnvironment_SavesToTheApplicationPicked()
        {
            var name = "cora-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var envId = DB.Environments_CreateOrUpdateEnvironment(name).Value;
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_CreateOrUpdateRole(null, name, null, ((int)Privobex.Security.BuildMasterSecuredTask.CredentialCreateEdit).ToString()).Value, null, null, envId, "G");
            Privobex.Security.UserContext.InvalidateCache();
            var url = "/administration/credentials/edit?Type=" + Uri.EscapeDataString(typeof(FeedResourceCredentials).FullName + "," + typeof(FeedResourceCredentials).Assembly.GetName().Name);
            string AsGranted(string verb, NameValueCollection form) => PageHost.Run(null, verb, url, form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            });
            var page = AsGranted("GET", null);

            AsGranted("POST", PostBack(page, "Save Credential", new NameValueCollection
            {
                [InputAfter(page, "Name:")] = name,
                [InputAfter(page, "Environment:")] = envId.ToString(),
                [InputAfter(page, "Application:")] = appId.ToString()
            }));

            Assert.Equal(appId, Assert.Single(DB.Credentials_GetCredentials(), c => c.Credential_Name == name).Application_Id);
        }

        /// <summary>Converting an older credential under a new credential name gives the new resource that credential.</summary>
        [Fact]
        public void ConvertLegacyCredentialPage_NewCredentialName_IsTheResourcesCredential()
        {
            var name = "legacy-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var id = DB.Credentials_CreateOrUpdateCredential(name, null, null, null, Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new FeedResourceCredentials { Url = "http://feed" }), null).Value;
            var url = "/secure-credentials/convert?CredentialId=" + id;
            var page = AsAdmin("GET", url, null, out _);

            AsAdmin("POST", url, PostBack(page, "Convert Legacy Resource Credential", new NameValueCollection
            {
                [InputAfter(page, "New credential name:")] = name + "-new",
                [InputAfter(page, "New resource name:")] = name
            }), out int status);

            Assert.Equal(200, status);
            Assert.Equal("global::" + name + "-new", DB.SecureResources_GetSecureResourceByName(name).Credential_Name);
        }

        /// <summary>The create-variable dialog opened for one application saves the variable to the application picked in its list.</summary>
        [Fact]
        public void CreateSystemVariablePage_SavesToTheApplicationPicked()
        {
            var name = "var-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var pickedId = DB.Applications_CreateApplication(name + "-picked").Value;
            var url = "/variables/system/create?ApplicationId=" + appId;
            var page = AsAdmin("GET", url, null, out _);

            AsAdmin("POST", url, PostBack(page, "Create", new NameValueCollection
            {
                [InputAfter(page, "Application:")] = pickedId.ToString(),
                [InputAfter(page, "Name:")] = name,
                [InputAfter(page, "Value:")] = "v"
            }), out int status);

            Assert.Equal(200, status);
            Assert.Equal(pickedId, Assert.Single(DB.Variables_GetVariableDefinitions(), v => v.Variable_Name == name).Application_Id);
        }

        /// <summary>
        /// The build page's manual approval checklist, posted back as its script posts it (the requirement's index in
        /// its hidden input, the "add" event with the comments), records the approval, and the build can then be
        /// promoted to that stage.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task BuildPage_ApprovalPostedFromItsChecklist_LetsTheBuildBePromoted()
        {
            var appId = DB.Applications_CreateApplication("approve-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            var stage = new PipelineStage { Name = "Production", Gate = new PipelineStageGate { UserApprovals = [new UserApproval { Name = "Admin" }] } };
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [stage] }.ToJson());
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, null, null, [], "Release", null, null).Value;
            var url = "/builds/build?BuildId=" + buildId;
            var page = AsAdmin("GET", url, null, out _);

            var checklist = Regex.Match(page, "<div id=\"([^\"]+)\" class=\"manual-approval-checklist\">.*?<input type=\"hidden\" name=\"([^\"]+)\"", RegexOptions.Singleline);
            var form = new NameValueCollection
            {
                ["__EVENTTARGET"] = checklist.Groups[1].Value,
                ["__EVENTARGUMENT"] = "add:fine by me",
                [checklist.Groups[2].Value] = "0"
            };
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__VIEWSTATE[A-Z]*|__EVENTVALIDATION)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            AsAdmin("POST", url, form, out int status);

            Assert.Equal(200, status);
            var model = new DataModels.BuildModel(buildId);
            Assert.Equal("fine by me", Assert.Single(Assert.Single(model.GetManualApprovalStatus(stage)).ApprovalsReceived).Comments_Text);
            Assert.True((await model.CanPromoteAsync("Production")).Success);
        }

        /// <summary>
        /// The promote page's "Do not deploy (advance to next stage only)" completes the build's promotion to the stage
        /// without a deployment, so the build can then be deployed to the next stage.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task PromotePage_AdvanceOnly_LetsTheBuildGoOnToTheNextStage()
        {
            var appId = DB.Applications_CreateApplication("advance-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }, new PipelineStage { Name = "Testing" }] }.ToJson());
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;
            var url = $"/builds/promote?ApplicationId={appId}&ReleaseNumber=1.0&BuildNumber={DB.Builds_GetBuildById(buildId).Build_Number}&PipelineStage=Integration";
            var page = AsAdmin("GET", url, null, out _);

            var mode = Regex.Match(page, "<select id=\"([^\"]+)\"[^>]*>\\s*<option value=\"now\"").Groups[1].Value;
            AsAdmin("POST", url, PostBack(page, "Deploy Build", new NameValueCollection { [mode] = "never" }), out int status);

            Assert.Equal(200, status);
            Assert.True((await new DataModels.BuildModel(buildId).CanPromoteAsync("Testing")).Success);
        }

        /// <summary>
        /// The promote page's "Deploy at a specific time..." with a date but no time records the promotion without a
        /// deployment, as it does with no date, rather than failing.
        /// </summary>
        [Fact]
        public void PromotePage_LaterWithADateButNoTime_RecordsThePromotionWithoutADeployment()
        {
            var appId = DB.Applications_CreateApplication("later-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }] }.ToJson());
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;
            var url = $"/builds/promote?ApplicationId={appId}&ReleaseNumber=1.0&BuildNumber={DB.Builds_GetBuildById(buildId).Build_Number}&PipelineStage=Integration";
            var page = AsAdmin("GET", url, null, out _);

            var mode = Regex.Match(page, "<select id=\"([^\"]+)\"[^>]*>\\s*<option value=\"now\"").Groups[1].Value;
            var date = Regex.Match(page, "<input type=\"text\" name=\"([^\"]+)\"[^>]*class=\"date\"").Groups[1].Value;
            AsAdmin("POST", url, PostBack(page, "Deploy Build", new NameValueCollection { [mode] = "later", [date] = "2030-12-24" }), out int status);

            Assert.Equal(200, status);
            Assert.Single(DB.Builds_GetPromotions(buildId));
        }

        /// <summary>The promote page's deploy variables offer a stage's own value of a variable, not the pipeline-wide one.</summary>
        [Fact]
        public void PromotePage_DeployVariable_OffersTheStagesValue()
        {
            var appId = DB.Applications_CreateApplication("stagevar-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }] }.ToJson());
            RaftItems.WriteItem(RaftItemType.ReleaseTemplate, appId, "Default", "{\"Name\":\"Default\",\"Pipeline\":\"Release\",\"DeploymentVariables\":["
                + "{\"Name\":\"Target\",\"InitialValue\":\"everywhere\"},{\"Name\":\"Target\",\"InitialValue\":\"integration-only\",\"PipelineStageNames\":[\"Integration\"]}]}");
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;

            var page = AsAdmin("GET", $"/builds/promote?ApplicationId={appId}&ReleaseNumber=1.0&BuildNumber={DB.Builds_GetBuildById(buildId).Build_Number}&PipelineStage=Integration", null, out _);

            Assert.Contains("integration-only", page);
            Assert.DoesNotContain("everywhere", page);
        }

        /// <summary>The promote page promotes a build again to a stage whose earlier deployment failed.</summary>
        [Fact]
        public void PromotePage_StageWhoseDeploymentFailed_PromotesAgain()
        {
            var appId = DB.Applications_CreateApplication("again-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }] }.ToJson());
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;
            DB.Builds_CompletePromotion(new DataModels.BuildModel(buildId).PromoteBuild("Integration"), Domains.PromotionStatus.Failed, null);
            var url = $"/builds/promote?ApplicationId={appId}&ReleaseNumber=1.0&BuildNumber={DB.Builds_GetBuildById(buildId).Build_Number}&PipelineStage=Integration";
            var page = AsAdmin("GET", url, null, out _);

            var mode = Regex.Match(page, "<select id=\"([^\"]+)\"[^>]*>\\s*<option value=\"now\"").Groups[1].Value;
            AsAdmin("POST", url, PostBack(page, "Deploy Build", new NameValueCollection { [mode] = "never" }), out _);

            Assert.Equal(2, DB.Builds_GetPromotions(buildId).Count);
        }

        /// <summary>A webhook created from an application's page (its picker hidden) is saved for that application.</summary>
        [Fact]
        public void EditWebhookPage_CreatedForAnApplication_IsSavedForIt()
        {
            var name = "hook-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var appId = DB.Applications_CreateApplication(name).Value;
            var url = "/administration/webhooks/edit?WebhookType=" + HttpUtility.UrlEncode(typeof(TestWebhook).FullName + "," + typeof(TestWebhook).Assembly.GetName().Name) + "&ApplicationId=" + appId;
            var page = AsAdmin("GET", url, null, out _);

            AsAdmin("POST", url, PostBack(page, "Save", new NameValueCollection
            {
                [InputAfter(page, "Name:")] = name,
                [InputAfter(page, "Plan:")] = "Deploy",
                [InputAfter(page, "Secret token:")] = "token"
            }), out _);

            Assert.Equal(appId, System.Linq.Enumerable.Single(DB.Webhooks_GetWebhooks(Privobex.Data.YNIndicator.Yes), h => h.Webhook_Name == name).Application_Id);
        }

        public sealed class TestWebhook : Privobex.BuildMaster.Webhooks.Webhook
        {
            public override System.Threading.Tasks.Task ProcessRequestAsync(Privobex.Web.AhHttpContext context, Data.Tables.Webhooks_Extended webhookData) => System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>An application's credentials list, refreshed as a dialog closes, holds that application's credentials only.</summary>
        [Fact]
        public void ApplicationCredentialsPage_Refreshed_ListsOnlyItsOwnCredentials()
        {
            var name = "own-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var appId = DB.Applications_CreateApplication(name).Value;
            var xml = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.Extensibility.Credentials.PrivobexProductCredentials { Host = "h" });
            DB.Credentials_CreateOrUpdateCredential(name, null, appId, "PrivobexProduct", xml, null);
            DB.Credentials_CreateOrUpdateCredential("other-" + name, null, DB.Applications_CreateApplication("other-" + name).Value, "PrivobexProduct", xml, null);
            var web = Assembly.Load("Privobex.BuildMaster.Web");
            var applicationPages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);

            var html = PageHost.Run(null, "GET", "/applications/" + appId + "/credentials", null, new NameValueCollection { ["inedojq-partialrender"] = "tblCredentials" }, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return applicationPages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out _);

            Assert.Contains(">" + name + "<", html);
            Assert.DoesNotContain("other-" + name, html);
        }

        /// <summary>A stage's user approval changed to a group on its edit dialog is saved as that group's approval.</summary>
        [Fact]
        public void ManualApprovalDialog_UserApprovalChangedToAGroup_SavesTheGroupApproval()
        {
            var name = "appr-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            // The pipeline has the test's own name: the dialog saves a working copy in the web temp path, a file named by the
            // application's id and the pipeline's name, which a "Release" pipeline of another run's application of that id shares.
            var id = Uri.EscapeDataString(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, name).ToString());
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, name, "{\"Name\":\"" + name + "\",\"Stages\":[{\"Name\":\"Integration\",\"Gate\":{\"UserApprovals\":[{\"Name\":\"Admin\"}]}}]}");
            var url = "/pipelines/edit-manual-approval?PipelineId=" + id + "&StageName=Integration&Index=0&Group=false";
            var page = AsAdmin("GET", url, null, out _);
            var group = Regex.Matches(page, "<input id=\"([^\"]+)\" type=\"hidden\" name=\"\\1\"")[1].Groups[1].Value; // the user's, then the group's picker

            AsAdmin("POST", url, PostBack(page, "Save", new NameValueCollection { ["ddlType"] = "group", [group] = "Administrators" }), out int status);

            Assert.Equal(200, status);
            var json = WebUtility.HtmlDecode(AsAdmin("GET", "/pipelines/edit-json?PipelineId=" + id, null, out _));
            Assert.Contains("\"UserApprovals\": []", json);
            Assert.Contains("\"Name\": \"Administrators\"", json);
        }

        /// <summary>The repository monitor editor's help text links the cron format's documentation (its HTML written as HTML).</summary>
        [Fact]
        public void RepositoryMonitorEditor_HelpText_LinksTheCronDocumentation()
        {
            var page = AsAdmin("GET", "/administration/repository-monitors/edit?RepositoryMonitorType=Privobex.BuildMaster.Extensibility.ResourceMonitors.ScheduledJobMonitor%2cBuildMasterExtensions", null, out _);

            Assert.Contains("See the <a target=\"_blank\" href=", page);
        }

        /// <summary>A new stage saved with "Multiple active builds: Yes" allows multiple active builds.</summary>
        [Fact]
        public void EditStageDialog_NewStageWithMultipleActiveBuilds_SavesTheChoice()
        {
            var name = "stage-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            // The pipeline has the test's own name, as its working copy's file is named by it (see the approval dialog's test).
            var id = Uri.EscapeDataString(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, name).ToString());
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, name, "{\"Name\":\"" + name + "\",\"Stages\":[{\"Name\":\"Integration\"}]}");
            var url = "/pipelines/edit-stage?PipelineId=" + id;
            var page = AsAdmin("GET", url, null, out _);

            AsAdmin("POST", url, PostBack(page, "Save Stage", new NameValueCollection
            {
                [Regex.Match(page, "type=\"text\" name=\"([^\"]+)\" required=\"required\"").Groups[1].Value] = "Staging",
                [Regex.Match(page, "<select id=\"[^\"]+\" name=\"([^\"]+)\">\\s*<option value=\"false\"").Groups[1].Value] = "true"
            }), out _);

            Assert.Matches(new Regex("\"Name\": \"Staging\",.*\"AllowMultipleActiveBuilds\": true", RegexOptions.Singleline), WebUtility.HtmlDecode(AsAdmin("GET", "/pipelines/edit-json?PipelineId=" + id, null, out _)));
        }

        /// <summary>A stage's issue statuses are dropped when its automated checks are saved with no issue restriction.</summary>
        [Fact]
        public void EditAutomatedChecksDialog_NoIssueRestriction_DropsTheStatuses()
        {
            var name = "checks-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            // The pipeline has the test's own name, as its working copy's file is named by it (see the approval dialog's test).
            var id = Uri.EscapeDataString(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, name).ToString());
            var stage = new PipelineStage { Name = "Integration" };
            stage.Gate.AutomatedChecks.Issues.Statuses = ["Resolved"];
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, name, new Pipeline { Name = name, Stages = [stage] }.ToJson());
            var url = "/pipelines/edit-automated-checks?PipelineId=" + id + "&StageName=Integration";
            var page = AsAdmin("GET", url, null, out _);

            AsAdmin("POST", url, PostBack(page, "Save", new NameValueCollection
            {
                [InputAfter(page, "Tests:")] = "NotRequired",
                [InputAfter(page, "Issues:")] = "0",
                [Regex.Match(page, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>\\s*Resolved").Groups[1].Value] = "Resolved"
            }), out _);

            Assert.DoesNotContain("Resolved", AsAdmin("GET", "/pipelines/edit-json?PipelineId=" + id, null, out _));
        }

        /// <summary>
        /// A user whose role for the application only views plans, pipelines and workflows is refused what changes them:
        /// the action editor, the workflow's delete and edit pages, the pipeline editor's discard of its working copy, and the
        /// shared action group's Save (its page shows why instead of the form).
        /// </summary>
        [Fact]
        public void PlanPipelineAndWorkflowChanges_ForAUserWhoOnlyViewsThem_AreRefused()
        {
            var name = "vic-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_CreateOrUpdateRole(null, name, null, string.Join(",", (int)Privobex.Security.BuildMasterSecuredTask.ViewPlan, (int)Privobex.Security.BuildMasterSecuredTask.Pipelines_View, (int)SecuredTask.WorkflowBasicAccess)).Value, null, appId, null, "G");
            Privobex.Security.UserContext.InvalidateCache();
            string AsViewer(string verb, string url, NameValueCollection form) => PageHost.Run(null, verb, url, form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)) ?? DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, verb, null, null));
            });

            var planActionGroupId = DB.Plans_CreateDeploymentPlanActionGroup(DB.Plans_CreateOrUpdateDeploymentPlan(name, Application_Id: appId), null, "Shared", null, null, null, null, null, null, null, null, null).Value;
            var actionGroupId = DB.Plans_GetDeploymentPlanActionGroup(planActionGroupId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Id;
            DB.Plans_CreateDeploymentPlanActionGroup(DB.Plans_CreateOrUpdateDeploymentPlan(name + "-b", Application_Id: appId), actionGroupId, null, null, null, null, null, null, null, null, null, null);
            var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, name, Privobex.Data.YNIndicator.Yes, null, null, null, null, null, null, null).Execute();
            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, "/plans/edit-action?PlanActionGroupId=" + planActionGroupId + "&ActionSeq=1")?.InnerException);
            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, "/workflows/delete?WorkflowId=" + workflowId + "&ApplicationId=" + appId)?.InnerException);
            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, "/workflows/edit?WorkflowId=" + workflowId)?.InnerException);

            var sharedUrl = "/plans/edit-shared-action-group?PlanId=" + actionGroupId;
            var shared = AsAdmin("GET", sharedUrl, null, out _);
            Assert.Contains("privilege for all deployment plans", AsViewer("POST", sharedUrl, PostBack(shared, "Save", new NameValueCollection { [InputAfter(shared, "Name:")] = "Changed" })));
            Assert.Equal("Shared", DB.Plans_GetActionGroup(actionGroupId).ActionGroups.Single().ActionGroup_Name);

            var id = Uri.EscapeDataString(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, name).ToString());
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, name, "{\"Name\":\"" + name + "\",\"Stages\":[{\"Name\":\"Integration\"}]}");
            var stage = AsAdmin("GET", "/pipelines/edit-stage?PipelineId=" + id, null, out _);
            AsAdmin("POST", "/pipelines/edit-stage?PipelineId=" + id, PostBack(stage, "Save Stage", new NameValueCollection { [Regex.Match(stage, "type=\"text\" name=\"([^\"]+)\" required=\"required\"").Groups[1].Value] = "Staging" }), out _);
            var undo = WebUtility.HtmlDecode(Regex.Match(AsAdmin("GET", "/pipelines/pipeline?PipelineId=" + id, null, out _), "class=\"button solid red\" href=\"(/0x44/[^\"]+)\"").Groups[1].Value);
            Assert.IsAssignableFrom<SecurityException>(Record.Exception(() => AsViewer("GET", undo, null))?.InnerException);
            Assert.Contains("Staging", AsAdmin("GET", "/pipelines/edit-json?PipelineId=" + id, null, out _));
        }

        /// <summary>The users page's delete link, asked for by a user holding no task, is refused by the page's own [SecuredTaskRequired].</summary>
        [Fact]
        public void UsersPageDeleteLink_ForAUserWithoutPrivileges_IsRefused()
        {
            var name = "carol-" + Guid.NewGuid().ToString("N");
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            var link = WebUtility.HtmlDecode(Regex.Match(AsAdmin("GET", "/administration/security/users", null, out _), "href=\"(/0x44/[^\"]*arg1=" + name + ")\"").Groups[1].Value);

            Exception refused = null;
            PageHost.Run(null, "GET", link, null, ctx =>
            {
                WebUserContext.SetUser(new BuiltInDirectory.BuiltInUser("stranger", "Stranger", null));
                ctx.Handler = DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, "GET", null, null));
                refused = Record.Exception(() => ValidateSecurityTasks(ctx));
                return refused == null ? ctx.Handler : new DelegatingHttpHandler(c => { });
            });

            Assert.IsAssignableFrom<SecurityException>(refused?.InnerException);
            Assert.NotEmpty(DB.Users_GetUser(name).Users);
        }

        /// <summary>
        /// Deleting a group on the groups page takes its privileges from its members at once: a member who managed security
        /// through the group is refused the page after the delete.
        /// </summary>
        [Fact]
        public void GroupsPageDelete_TakesTheGroupsPrivilegesFromItsMembers()
        {
            var name = "gina-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.Users_CreateOrUpdateUser(name, name, null, "<Groups><Group>" + name + "-group</Group></Groups>");
            DB.Security_AddPrivilege(null, null, name + "-group", "G", DB.Security_CreateOrUpdateRole(null, name, null, ((int)Privobex.Security.BuildMasterSecuredTask.ManageSecurity).ToString()).Value, null, null, null, "G");
            Privobex.Security.UserContext.InvalidateCache();
            Assert.Null(CheckAs(name, "/administration/security/groups"));

            var link = WebUtility.HtmlDecode(Regex.Match(AsAdmin("GET", "/administration/security/groups", null, out _), "href=\"(/0x44/[^\"]*arg1=" + name + "-group)\"").Groups[1].Value);
            PageHost.Run(null, "GET", link, null, ctx => { WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin")); return DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, "GET", null, null)); });

            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, "/administration/security/groups")?.InnerException);
        }

        /// <summary>The raft download link of the rafts page, asked for by a user holding no task, is refused.</summary>
        [Fact]
        public void RaftDownload_ForAUserWithoutPrivileges_IsRefused()
        {
            var name = "hank-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            Privobex.Security.UserContext.InvalidateCache();
            var link = WebUtility.HtmlDecode(Regex.Match(AsAdmin("GET", "/rafts", null, out _), "href=\"(/handlers/download-raft[^\"]*)\"").Groups[1].Value);

            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, link)?.InnerException);
        }

        /// <summary>The request module's task check of the page at the URL for the user; null when it passes.</summary>
        private static Exception CheckAs(string name, string url)
        {
            Exception refused = null;
            PageHost.Run(null, "GET", url, null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                ctx.Handler = Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
                Privobex.Web.HttpArgs.HttpArgumentProvider.InitializeArguments(ctx.Handler, ctx);
                refused = Record.Exception(() => ValidateSecurityTasks(ctx));
                return new DelegatingHttpHandler(c => { });
            });
            return refused;
        }

        /// <summary>
        /// The pages and handler that change an application (its issue tracker, its release variables, a configuration file
        /// instance's state) or purge applications are refused to a user whose role only views releases, configuration files
        /// and applications and manages issues; the handler deletes the instance for the administrator, keeping its environment.
        /// </summary>
        [Fact]
        public void ApplicationChangePages_ForAUserWhoOnlyViewsOrManagesIssues_AreRefused()
        {
            var name = "otto-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
            var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "settings.ini", null, null).Value;
            var envId = DB.Environments_CreateOrUpdateEnvironment(name).Value;
            DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Integration", envId, false, null, null, null);
            var tasks = new[] { (int)Privobex.Security.BuildMasterSecuredTask.ReleaseView, (int)SecuredTask.ConfigurationFiles_View, (int)Privobex.Security.BuildMasterSecuredTask.ManageApplicationsRead, (int)SecuredTask.IssueTracking_ManageIssues };
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_CreateOrUpdateRole(null, name, null, string.Join(",", tasks)).Value, null, null, null, "G");
            Privobex.Security.UserContext.InvalidateCache();

            foreach (var url in new[] { "/applications/" + appId + "/issue-tracking/edit-provider", "/variables/set-release-values?ApplicationId=" + appId + "&ReleaseId=" + releaseId, "/variables/edit-release-variable?ReleaseId=" + releaseId, "/purge-application" })
                Assert.IsAssignableFrom<SecurityException>(CheckAs(name, url)?.InnerException);

            var deleteInstance = "/0x44/Privobex.BuildMaster.Web/Privobex.BuildMaster.Web.WebApplication.Applications.Configuration.ManageConfigurationFileInstances/SetInstanceActiveIndicator?configurationFileId=" + fileId + "&instanceName=Integration&activeIndicator=N";
            string DeleteInstanceAs(string user) => PageHost.Run(null, "GET", deleteInstance, null, ctx => { WebUserContext.SetUser(BuiltInDirectory.GetUser(user)); return DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)); });
            Privobex.BuildMaster.Data.Tables.ConfigurationFileInstances_Extended Instance() => DB.ConfigurationFiles_GetConfigurationFile(fileId, Privobex.Data.YNIndicator.Yes).ConfigurationFileInstances_Extended.Single();

            Record.Exception(() => DeleteInstanceAs(name));
            Assert.Equal(Privobex.Data.YNIndicator.Yes, Instance().Active_Indicator);
            DeleteInstanceAs("Admin");
            var deleted = Instance();
            Assert.Equal((Privobex.Data.YNIndicator.No, envId), (deleted.Active_Indicator, deleted.Environment_Id));
        }

        /// <summary>
        /// Duplicating a global workflow and the application's workflow editor ask for the workflow tasks: they are refused
        /// to a user who only views workflows and manages templates.
        /// </summary>
        [Fact]
        public void WorkflowPages_ForAUserWhoOnlyViewsWorkflowsOrManagesTemplates_AreRefused()
        {
            var name = "walt-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var tasks = new[] { (int)SecuredTask.ViewProcessTemplates, (int)SecuredTask.ManageApplicationTemplates };
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_CreateOrUpdateRole(null, name, null, string.Join(",", tasks)).Value, null, null, null, "G");
            Privobex.Security.UserContext.InvalidateCache();

            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, "/administration/workflows/clone")?.InnerException);
            Assert.IsAssignableFrom<SecurityException>(CheckAs(name, "/applications/" + appId + "/workflows")?.InnerException);
        }

        /// <summary>
        /// Create Release, which gives its application as IScopedByApplication, is checked against that application: a user
        /// granted the Administer role for one application passes the module's check there and is refused it for another.
        /// </summary>
        [Fact]
        public void CreateReleasePage_ForAUserGrantedOneApplication_IsAllowedThereOnly()
        {
            var name = "dora-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var otherId = DB.Applications_CreateApplication(name + "-other").Value;
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetRoles().Single(r => r.Role_Name == "Administer").Role_Id, null, appId, null, "G");
            Privobex.Security.UserContext.InvalidateCache();

            Exception Check(int applicationId) => CheckAs(name, "/releases/edit?ApplicationId=" + applicationId);

            Assert.Null(Check(appId));
            Assert.IsAssignableFrom<SecurityException>(Check(otherId)?.InnerException);
        }

        /// <summary>
        /// The PowerShell script editor, which names its task by Privobex.Security's [SecuredTaskRequired], is checked against
        /// the script's application: a user granted the Administer role for one application is refused another's script.
        /// </summary>
        [Fact]
        public void EditPowerShellScriptPage_ForAUserGrantedOneApplication_IsAllowedThereOnly()
        {
            var name = "erin-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var otherId = DB.Applications_CreateApplication(name + "-other").Value;
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetRoles().Single(r => r.Role_Name == "Administer").Role_Id, null, appId, null, "G");
            Privobex.Security.UserContext.InvalidateCache();

            Exception Check(int applicationId) => CheckAs(name, "/scripts/edit-powershell?ScriptAssetId=" + DB.ScriptAssets_CreateOrUpdateScript("check.ps1", applicationId, [], null, null, null).Value);

            Assert.Null(Check(appId));
            Assert.IsAssignableFrom<SecurityException>(Check(otherId)?.InnerException);
        }

        /// <summary>
        /// The cancel-release page, which changes the release's status, is refused to a user whose role for the
        /// application only views releases, and opens for one whose role may manage the release (as its Cancel button).
        /// </summary>
        [Fact]
        public void CancelReleasePage_ForAUserWhoOnlyViewsReleases_IsRefused()
        {
            var name = "ivy-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var url = "/releases/cancel-release?ReleaseId=" + DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
            string Granted(Privobex.Security.BuildMasterSecuredTask task)
            {
                var user = name + "-" + (int)task;
                DB.Users_CreateOrUpdateUser(user, user, null, null);
                DB.Security_AddPrivilege(null, null, user, "U", DB.Security_CreateOrUpdateRole(null, user, null, ((int)task).ToString()).Value, null, appId, null, "G");
                return user;
            }
            var viewer = Granted(Privobex.Security.BuildMasterSecuredTask.Releases_ViewReleases);
            var manager = Granted(Privobex.Security.BuildMasterSecuredTask.ManageRelease);
            Privobex.Security.UserContext.InvalidateCache();

            Assert.IsAssignableFrom<SecurityException>(CheckAs(viewer, url)?.InnerException);
            Assert.Null(CheckAs(manager, url));
        }

        /// <summary>
        /// Administration pages that change server-wide data are refused to a user whose role holds only another
        /// administration task, and open for one holding the task their sibling pages ask for.
        /// </summary>
        [Fact]
        public void AdministrationPages_ForAUserHoldingAnotherTask_AreRefused()
        {
            var name = "iris-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string Granted(SecuredTask task)
            {
                var user = name + "-" + (int)task;
                DB.Users_CreateOrUpdateUser(user, user, null, null);
                DB.Security_AddPrivilege(null, null, user, "U", DB.Security_CreateOrUpdateRole(null, user, null, ((int)task).ToString()).Value, null, null, null, "G");
                return user;
            }
            var pages = new[]
            {
                ("/administration/edit/edit-change-script", SecuredTask.ConfigureAdmins, SecuredTask.Manage_GlobalAdministration),
                ("/administration/ceip", (SecuredTask)Privobex.Security.BuildMasterSecuredTask.AdminEventHandlersEdit, SecuredTask.ManageServerConfiguration),
                ("/administration/legacy/delete-extension-config", (SecuredTask)Privobex.Security.BuildMasterSecuredTask.ManagePackageSources, (SecuredTask)Privobex.Security.BuildMasterSecuredTask.ManageSystemSettings),
                ("/administration/api-key", SecuredTask.AuditLogView, SecuredTask.ConfigureApiKey),
            };
            foreach (var (url, other, needed) in pages)
            {
                var (refused, allowed) = (Granted(other), Granted(needed));
                Privobex.Security.UserContext.InvalidateCache();

                Assert.IsAssignableFrom<SecurityException>(CheckAs(refused, url)?.InnerException);
                Assert.Null(CheckAs(allowed, url));
            }
        }

        /// <summary>
        /// The build page links its deploy to a stage for a user granted the promote task only in the stage's
        /// environment, as the promote page it opens allows; not to a stage in another environment.
        /// </summary>
        [Fact]
        public void BuildPage_ForAUserGrantedDeployInOneEnvironment_LinksTheDeployThere()
        {
            var name = "gene-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var envId = DB.Environments_CreateOrUpdateEnvironment(name).Value;
            DB.Environments_CreateOrUpdateEnvironment(name + "-other");
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            var roleId = DB.Security_CreateOrUpdateRole(null, name, null, ((int)Privobex.Security.BuildMasterSecuredTask.PromoteBuild).ToString()).Value;
            DB.Security_AddPrivilege(null, null, name, "U", roleId, null, null, envId, "G");
            Privobex.Security.UserContext.InvalidateCache();

            string Page(string environmentName)
            {
                var stage = new PipelineStage { Name = "Integration", Targets = [new PipelineStageTarget { EnvironmentName = environmentName }] };
                RaftItems.WriteItem(RaftItemType.Pipeline, appId, environmentName, new Pipeline { Name = environmentName, Stages = [stage] }.ToJson());
                var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, null, null, [], environmentName, null, null).Value;
                return PageHost.Run(null, "GET", "/builds/build?BuildId=" + buildId, null, ctx =>
                {
                    WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                    return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
                });
            }

            Assert.Contains("PipelineStage=Integration\"", Page(name));
            Assert.DoesNotContain("PipelineStage=Integration\"", Page(name + "-other"));
        }

        /// <summary>
        /// The variable editor, for a user granted the Administer role for one application, opens for that application's
        /// variables and is refused for an environment's or an application group's, which the grant does not reach.
        /// </summary>
        [Fact]
        public void VariableEditor_ForAUserGrantedOneApplication_IsRefusedAnEnvironmentOrGroup()
        {
            var name = "hank-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var envId = DB.Environments_CreateOrUpdateEnvironment(name).Value;
            var groupId = DB.Context.Default.ApplicationGroups_GetOrCreateApplicationGroup(name).Value;
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetRoles().Single(r => r.Role_Name == "Administer").Role_Id, null, appId, null, "G");
            Privobex.Security.UserContext.InvalidateCache();

            Exception Check(string query) => CheckAs(name, "/variables/edit?" + query);

            Assert.Null(Check("ApplicationId=" + appId));
            Assert.IsAssignableFrom<SecurityException>(Check("EnvironmentId=" + envId)?.InnerException);
            Assert.IsAssignableFrom<SecurityException>(Check("ApplicationGroupId=" + groupId)?.InnerException);
        }

        /// <summary>
        /// A user granted the Administer role for one application, whom the page's check lets follow a triggered build of
        /// it, sees the page and its log (the progress it polls is checked the same way).
        /// </summary>
        [Fact]
        public void ExecutionInProgressPage_ForAUserGrantedTheApplication_FollowsItsTriggeredBuild()
        {
            var name = "ivan-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetRoles().Single(r => r.Role_Name == "Administer").Role_Id, null, appId, null, "G");
            Privobex.Security.UserContext.InvalidateCache();
            var url = "/executions/execution-in-progress?ExecutionId=" + DB.Executions_CreateBuildTriggerExecution("Build", appId).Value;

            Assert.Null(CheckAs(name, url));
            var html = PageHost.Run(null, "GET", url, null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);
            Assert.True(status == 200, status + ": " + html);
            Assert.Contains("ExecutionInProgressPage.Init(", html);
        }

        /// <summary>The JSON variables editor of a deployable is checked in the deployable's application: a user granted it may open it.</summary>
        [Fact]
        public void JsonVariablesPageOfADeployable_ForAUserGrantedItsApplication_IsAllowed()
        {
            var name = "jude-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var deployableId = StoredProcs.Applications_CreateOrUpdateDeployable(null, appId, "Web", null).Execute();
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetRoles().Single(r => r.Role_Name == "Administer").Role_Id, null, appId, null, "G");
            Privobex.Security.UserContext.InvalidateCache();

            Assert.Null(CheckAs(name, "/variables/edit-json?DeployableId=" + deployableId));
        }

        /// <summary>A variable's name on its application's variable list opens that variable's editor.</summary>
        [Fact]
        public void ApplicationVariablesPage_LinksEachVariableToItsEditor()
        {
            var appId = DB.Applications_CreateApplication("vars-" + Guid.NewGuid().ToString("N").Substring(0, 8)).Value;
            var variableId = DB.Variables_CreateOrUpdateVariable("AppVar", "S", PrivobexLib.UTF8Encoding.GetBytes("app value"), Application_Id: appId).Value;
            ApplicationCache.Invalidate();

            var web = Assembly.Load("Privobex.BuildMaster.Web");
            var applicationPages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);

            var html = PageHost.Run(null, "GET", "/applications/" + appId + "/settings/variables", null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return applicationPages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            });

            Assert.Contains("href=\"/variables/edit?VariableId=" + variableId + "\"", html);
        }

        /// <summary>A user's time zone preference is the time zone the pages give that user's dates in.</summary>
        [Fact]
        public void ReleaseOverviewPage_ForAUserWithATimeZone_GivesTheDatesInIt()
        {
            var name = "tz-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release" }.ToJson());
            API.Releases.CreateRelease(appId, "Release", "1.0");
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            DB.Security_AddPrivilege(null, null, name, "U", DB.Security_GetRoles().Single(r => r.Role_Name == "Administer").Role_Id, null, appId, null, "G");
            DB.UserConfiguration_SetValue(name, "TimeZone", "Asia/Tokyo");
            Privobex.Security.UserContext.InvalidateCache();
            var release = DB.Releases_GetReleaseSlim(appId, "1.0");

            var web = Assembly.Load("Privobex.BuildMaster.Web");
            var applicationPages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);
            var html = PageHost.Run(null, "GET", "/applications/" + appId + "/releases/release?ReleaseId=" + release.Release_Id, null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                return applicationPages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            });

            var created = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(release.CreatedOn_Date.Value, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo"));
            Assert.Contains(" on " + created.ToString("G"), html);
        }

        /// <summary>The preferences page's time zone box offers the zones the page takes (its list), and one picked from them is saved.</summary>
        [Fact]
        public void UserPreferencesPage_TimeZonePickedFromItsSuggestions_IsSaved()
        {
            var name = "tzpick-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            DB.Users_CreateOrUpdateUser(name, name, null, null);
            Func<HttpContext, IHttpHandler> route = ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser(name));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            };
            var page = PageHost.Run(null, "GET", "/users/preferences", null, route);

            var box = Regex.Match(page, "<input[^>]* list=\"([^\"]+)\"[^>]* name=\"([^\"]+)\"");
            var offered = Regex.Match(page, "<datalist id=\"" + Regex.Escape(box.Groups[1].Value) + "\">(.*?)</datalist>").Groups[1].Value;
            var tokyo = TimeZoneInfo.FindSystemTimeZoneById("Asia/Tokyo").DisplayName;
            Assert.Contains("<option value=\"" + tokyo + "\">", offered);

            var form = new NameValueCollection
            {
                ["__EVENTTARGET"] = Regex.Match(HttpUtility.HtmlDecode(page), @"__doPostBack\('([^']+)'").Groups[1].Value,
                ["__EVENTARGUMENT"] = string.Empty,
                [box.Groups[2].Value] = tokyo
            };
            PageHost.Run(null, "POST", "/users/preferences", form, route);
            var saved = DB.UserConfiguration_GetUserConfiguration(name).Single(c => c.Key_Name == "TimeZone").Value_Text;
            Assert.Equal(tokyo, TimeZoneInfo.FindSystemTimeZoneById(saved).DisplayName);
        }

        /// <summary>The configuration file list's data method gives each file's instances and versions, and offers Deploy.</summary>
        [Fact]
        public void ConfigurationFileList_GivesEachFilesInstancesAndVersions()
        {
            var appId = DB.Applications_CreateApplication("cfl-" + Guid.NewGuid().ToString("N").Substring(0, 8)).Value;
            var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "settings.ini", null, null).Value;
            DB.ConfigurationFiles_CreateConfigurationFileInstance(fileId, "Integration", null, false, null, null, null);
            DB.ConfigurationFiles_CreateConfigurationFileVersions(fileId, "<ConfigFiles><Version Instance_Name=\"Integration\" File_Bytes=\"\"/></ConfigFiles>", null);
            ApplicationCache.Invalidate();
            var url = Regex.Match(AsAdmin("GET", "/applications/" + appId + "/configuration-files", null, out _), "\"configFilesJsonUrl\":\"([^\"]+)\"").Groups[1].Value;

            var json = PageHost.Run(null, "POST", url, new NameValueCollection { ["applicationId"] = appId.ToString(), ["includeInactive"] = "false" },
                ctx => { WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin")); return DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)); });

            Assert.Contains("\"instances\":[{\"name\":\"Integration\"", json);
            Assert.Contains("\"Version_Number\":1,", json);
            Assert.Contains("\"canDeploy\":true", json);
        }

        /// <summary>Import from a package source the page lists queues the import from that source's feed.</summary>
        [Fact]
        public void ImportApplicationPage_FromAListedPackageSource_QueuesTheImportFromItsFeed()
        {
            var feedUrl = "http://127.0.0.1:9/upack/apps-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/";
            var sourceId = DB.SecureResources_CreateOrUpdateSecureResource("apps-" + Guid.NewGuid().ToString("N").Substring(0, 8), null, null, "G",
                Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.SecureResources.UniversalPackageSource { ApiEndpointUrl = feedUrl }), null).Value;
            var page = AsAdmin("GET", "/import-application", null, out _);
            var form = new NameValueCollection
            {
                ["__EVENTTARGET"] = Regex.Match(HttpUtility.HtmlDecode(page), @"__doPostBack\('([^']+)'[^>]*>Import Application Version").Groups[1].Value,
                ["__EVENTARGUMENT"] = string.Empty,
                [InputAfter(page, "Import from:")] = "source",
                [InputAfter(page, "Package source:")] = sourceId.ToString(),
                [InputAfter(page, "Package name:")] = "HelloApp",
                [InputAfter(page, "Package version:")] = "1.0.0",
                [InputAfter(page, "Application name:")] = "HelloCopy"
            };
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = form[hidden.Groups[1].Value] ?? HttpUtility.HtmlDecode(hidden.Groups[2].Value);

            var executionId = Regex.Match(AsAdmin("POST", "/import-application", form, out int status), "ExecutionId=(\\d+)").Groups[1].Value;

            Assert.Equal(200, status);
            Assert.Contains("UniversalFeedUrl=\"" + feedUrl + "\"", DB.Executions_GetExecution(int.Parse(executionId)).Execution_Configuration);
        }

        /// <summary>A restore started from the page queues the import of the package name and version typed in its pickers.</summary>
        [Fact]
        public void RestoreApplicationPage_QueuesTheRestoreOfTheNameAndVersionTyped()
        {
            var sourceId = DB.SecureResources_CreateOrUpdateSecureResource("backups-" + Guid.NewGuid().ToString("N").Substring(0, 8), null, null, "G",
                Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.SecureResources.UniversalPackageSource { ApiEndpointUrl = "http://127.0.0.1:9/upack/backups/" }), null).Value;
            var page = AsAdmin("GET", "/restore-application", null, out _);
            var form = new NameValueCollection
            {
                ["__EVENTTARGET"] = Regex.Match(HttpUtility.HtmlDecode(page), @"__doPostBack\('([^']+)'[^>]*>Restore<").Groups[1].Value,
                ["__EVENTARGUMENT"] = string.Empty,
                [InputAfter(page, "Package source:")] = sourceId.ToString(),
                [InputAfter(page, "Name:")] = "HelloBackup",
                [InputAfter(page, "Version:")] = "2612.14.1222",
                [InputAfter(page, "Overwrite behavior:")] = "RenameRestored"
            };
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = form[hidden.Groups[1].Value] ?? HttpUtility.HtmlDecode(hidden.Groups[2].Value);

            var executionId = Regex.Match(AsAdmin("POST", "/restore-application", form, out _), "ExecutionId=(\\d+)").Groups[1].Value;

            Assert.Contains("PackageName=\"HelloBackup\" PackageVersion=\"2612.14.1222\"", DB.Executions_GetExecution(int.Parse(executionId)).Execution_Configuration);
        }

        /// <summary>The import page's "create..." leads to the secure resources, whose package sources its picker lists.</summary>
        [Fact]
        public void ImportApplicationPage_CreateLeadsToTheSecureResourcesItsPickerLists()
        {
            var href = Regex.Match(AsAdmin("GET", "/import-application", null, out _), "<a href=\"([^\"]+)\"[^>]*>create\\.\\.\\.</a>").Groups[1].Value;

            Assert.Contains("Create Secure Resource", AsAdmin("GET", HttpUtility.HtmlDecode(href), null, out _));
        }

        /// <summary>An application a new-application recipe creates is listed at once on /all-applications.</summary>
        [Fact]
        public void NewApplicationRecipe_Run_ListsTheApplicationAtOnce()
        {
            var name = "recipe-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var environmentId = DB.Environments_CreateOrUpdateEnvironment("env-" + name);
            var url = "/administration/applications/create/recipe?RecipeType=Privobex.BuildMaster.Extensibility.Recipes.StandardApplicationRecipe%2cPrivobex.BuildMaster";
            AsAdmin("GET", "/all-applications", null, out _);
            var page = AsAdmin("GET", url, null, out _);
            var form = new NameValueCollection
            {
                [Regex.Match(page, "value=\"Standard Application\" name=\"([^\"]+)\"").Groups[1].Value] = name,
                [Regex.Match(page, "name=\"([^\"]+)\"[^>]*display: none").Groups[1].Value] = environmentId.ToString(),
                [Regex.Match(page, "name=\"([^\"]+)\" value=\"Execute Recipe\"").Groups[1].Value] = "Execute Recipe"
            };
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);

            AsAdmin("POST", url, form, out _);

            Assert.Contains(">" + name + "<", AsAdmin("GET", "/all-applications", null, out _));
        }

        /// <summary>The credential scope page's application list, changed, leads to the page for the application chosen.</summary>
        [Fact]
        public void SelectCredentialScopePage_ApplicationChosen_LeadsToThatApplicationsScope()
        {
            var appId = DB.Applications_CreateApplication("scope-" + Guid.NewGuid().ToString("N").Substring(0, 8)).Value;
            DB.Environments_CreateOrUpdateEnvironment("scope-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            ApplicationCache.Invalidate();
            var url = "/administration/credentials/select-scope";
            var page = AsAdmin("GET", url, null, out _);
            var list = Regex.Match(page, "<select id=\"[^\"]+\" name=\"([^\"]+)\"").Groups[1].Value;
            var form = new NameValueCollection { ["__EVENTTARGET"] = list, ["__EVENTARGUMENT"] = string.Empty, [list] = appId.ToString() };
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__VIEWSTATE[A-Z]*|__EVENTVALIDATION)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);

            PageHost.Run(null, "POST", url, form, null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return Pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status, out var headers);

            Assert.Equal(302, status);
            Assert.Equal(url + "?ApplicationId=" + appId, headers["Location"]);
        }

        /// <summary>An application's settings saved on its settings page show at once: the form opened again holds the new description.</summary>
        [Fact]
        public void EditApplicationPage_Save_ShowsTheNewValuesAtOnce()
        {
            var name = "edit-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var url = "/applications/" + DB.Applications_CreateApplication(name, Application_Description: "old") + "/settings";
            var web = Assembly.Load("Privobex.BuildMaster.Web");
            var pages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);
            var page = AsAdmin("GET", url, null, out _, pages);

            AsAdmin("POST", url, PostBack(page, "Save Basic Settings", new NameValueCollection
            {
                [Regex.Match(page, "value=\"" + name + "\" name=\"([^\"]+)\"").Groups[1].Value] = name,
                [Regex.Match(page, "<textarea[^>]* name=\"([^\"]+)\"").Groups[1].Value] = "new"
            }), out _, pages);

            Assert.Matches("<textarea[^>]*>\r?\nnew</textarea>", AsAdmin("GET", url, null, out _, pages));
        }

        /// <summary>The application's overview carries its tabs: links to its builds, releases and pipelines pages.</summary>
        [Fact]
        public void ApplicationOverviewPage_LinksTheApplicationsBuildsReleasesAndPipelines()
        {
            var appId = DB.Applications_CreateApplication("nav-" + Guid.NewGuid().ToString("N").Substring(0, 8)).Value;
            var web = Assembly.Load("Privobex.BuildMaster.Web");
            var pages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);

            var html = AsAdmin("GET", "/applications/" + appId + "/overview", null, out _, pages);

            foreach (var tab in new[] { "builds\">Builds<", "releases\">Releases<", "pipelines?Global=false\">Pipelines<" })
                Assert.Contains("href=\"/applications/" + appId + "/" + tab, html);
        }

        /// <summary>A change script saved with a deployable on its edit page is listed with it, under the list's filter by that deployable.</summary>
        [Fact]
        public void CreateOrUpdateChangeScriptPage_SavesTheScriptWithItsDeployable()
        {
            var appId = DB.Applications_CreateApplication("cs-" + Guid.NewGuid().ToString("N").Substring(0, 8)).Value;
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            var deployableId = StoredProcs.Applications_CreateOrUpdateDeployable(null, appId, "Database", null).Execute();
            var url = "/change-scripts/edit?ApplicationId=" + appId;
            var page = AsAdmin("GET", url, null, out _);

            AsAdmin("POST", url, PostBack(page, "Save Change Script", new NameValueCollection
            {
                [Regex.Match(page, "<select id=\"([^\"]+)\"").Groups[1].Value] = "1.0",
                ["ddlDeployable"] = deployableId.ToString(),
                [Regex.Match(page, "type=\"text\" name=\"([^\"]+)\"").Groups[1].Value] = "AddTable",
                ["txtScript"] = "create table t (i int);"
            }), out _);

            Assert.Contains(">AddTable</a></td><td>Database</td>", AsAdmin("GET", "/applications/" + appId + "/change-scripts?Deployable=Database", null, out _));
        }

        /// <summary>A PowerShell script created on its create page is listed among the global PowerShell scripts.</summary>
        [Fact]
        public void CreatePowerShellScriptPage_Save_ListsTheScriptAmongTheGlobalOnes()
        {
            var name = "ps-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = AsAdmin("GET", "/scripts/create-powershell", null, out _);

            AsAdmin("POST", "/scripts/create-powershell", PostBack(page, "Save", new NameValueCollection
            {
                [Regex.Match(page, "type=\"text\"[^>]* name=\"([^\"]+)\"").Groups[1].Value] = name
            }), out _);

            Assert.Contains(">" + name + "</a>", AsAdmin("GET", "/administration/scripts/powershell", null, out _));
        }

        /// <summary>A global workflow saved unchanged on its edit page keeps its "Allow local changes" option.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WorkflowEditPage_SavedUnchanged_KeepsTheLocalChangesOption(bool allowLocalChanges)
        {
            var name = "wf-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, null, name, Privobex.Data.YNIndicator.Yes, Privobex.Data.YNIndicator.No, null, (Privobex.Data.YNIndicator)allowLocalChanges).Execute().Value;
            StoredProcs.Workflows_MakeGlobal(workflowId).ExecuteNonQuery();
            var url = "/workflows/edit?WorkflowId=" + workflowId;
            var page = AsAdmin("GET", url, null, out _);
            var form = new NameValueCollection();
            foreach (Match box in Regex.Matches(page, "<input id=\"[^\"]*\" type=\"checkbox\" name=\"([^\"]+)\" checked=\"checked\""))
                form[box.Groups[1].Value] = "on";

            AsAdmin("POST", url, PostBack(page, "Save Workflow", form), out _);

            Assert.Equal(allowLocalChanges, StoredProcs.Workflows_GetWorkflow(workflowId).Execute().Workflows_Extended.Single().AllowLocalChanges_Indicator);
        }

        /// <summary>The modal link test page's links open the page they link to in the framed dialog, with or without a part of the page to render again, and with the links' close options.</summary>
        [Fact]
        public void ModalHyperLinkTestPage_LinksOpenTheFramedDialog()
        {
            var page = AsAdmin("GET", "/test/modalhyperlink", null, out _);

            Assert.Contains("src=\"/resources/PrivobexLib/jQuery/inedojq/inedojq_frameddialog.js", page);
            Assert.Contains("onclick=\"$.inedojq_frameddialog(this.href,{width: 600, height: 450, resizable: false, refreshOnClose: false });return false;\">Default Options</a>", page);
            Assert.Contains("{width: 600, height: 450, resizable: false, refreshOnClose: true });return false;\">RefreshOnClose", page);
            Assert.Contains("{width: 600, height: 450, resizable: false, refreshOnClose: false, redirectOnClose: &#39;/test/simple&#39; });return false;\">RedirectToOnClose", page);
            Assert.Contains("onclick=\"$.inedojq_frameddialog(this.href,{partialRender:{selector:&#39;#ctlTicks&#39;,headerArgs:&#39;&#39;}, width: 600, height: 450, resizable: false, refreshOnClose: false });return false;\">UpdateOnClose", page);
        }

        /// <summary>A recipe of this test only that works on an application, which it keeps when it runs.</summary>
        [Privobex.BuildMaster.Extensibility.Recipes.RecipeProperties("Application Recipe", "Works on an application.", Privobex.BuildMaster.Extensibility.Recipes.RecipeScopes.None)]
        public sealed class ApplicationRecipe : Privobex.BuildMaster.Extensibility.Recipes.RecipeBase, Privobex.BuildMaster.Extensibility.Recipes.IApplicationRecipe
        {
            public static int LastApplicationId;
            public int ApplicationId { get; set; }
            public override void Execute() => LastApplicationId = this.ApplicationId;
        }

        /// <summary>The recipe page of a recipe that works on an application (its application required) opens, and runs the recipe on the application picked.</summary>
        [Fact]
        public void RecipePage_ForAnApplicationRecipe_RunsItOnThePickedApplication()
        {
            var appId = DB.Applications_CreateApplication("rec-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            var url = "/recipes/execute?RecipeType=" + Uri.EscapeDataString(typeof(ApplicationRecipe).FullName + "," + typeof(ApplicationRecipe).Assembly.GetName().Name)
                + "&RecipeProperties=" + Uri.EscapeDataString("|ApplicationId=" + appId);
            var page = AsAdmin("GET", url, null, out int status);
            Assert.Equal(200, status);

            AsAdmin("POST", url, PostBack(page, "Execute Recipe", new NameValueCollection
            {
                [Regex.Match(page, "<input type=\"submit\" name=\"([^\"]+)\" value=\"Execute Recipe\"").Groups[1].Value] = "Execute Recipe",
                ["ctlApplicationPicker"] = appId.ToString()
            }), out _);

            Assert.Equal(appId, ApplicationRecipe.LastApplicationId);
        }

        /// <summary>A legacy action of this test only, whose editor edits the action's timeout itself.</summary>
        [System.ComponentModel.DisplayName("Timed Step")]
        [Privobex.BuildMaster.Web.Controls.CustomEditor(typeof(TimedStepEditor))]
        public sealed class TimedStep : Privobex.BuildMaster.Extensibility.Actions.ActionBase
        {
        }

        public sealed class TimedStepEditor : Privobex.BuildMaster.Web.Controls.Extensions.ActionEditorBase
        {
            private readonly System.Web.UI.WebControls.TextBox txtSeconds = new System.Web.UI.WebControls.TextBox { ID = "txtSeconds" };
            public override bool DisplayTimeout => false;
            protected override void CreateChildControls() => this.Controls.Add(this.txtSeconds);
            public override void BindToForm(Privobex.BuildMaster.Extensibility.Actions.ActionBase extension) => this.txtSeconds.Text = extension.Timeout.ToString();
            public override Privobex.BuildMaster.Extensibility.Actions.ActionBase CreateFromForm() => new TimedStep { Timeout = int.Parse(this.txtSeconds.Text) };
        }

        /// <summary>An action whose editor does not display the action editor's own timeout box is edited without that box, and keeps the timeout its editor gives when it is saved.</summary>
        [Fact]
        public void ActionEditor_OfAnEditorNotDisplayingTheTimeout_SavesTheEditorsTimeout()
        {
            var name = "act-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            var planActionGroupId = DB.Plans_CreateDeploymentPlanActionGroup(DB.Plans_CreateOrUpdateDeploymentPlan(name, Application_Id: appId), null, name, null, null, null, null, null, null, null, null, null).Value;
            var actionGroupId = DB.Plans_GetDeploymentPlanActionGroup(planActionGroupId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Id;
            DB.Plans_CreateOrUpdateAction(actionGroupId, null, null, null, null, false, Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new TimedStep { Timeout = 30 }), "Timed", true, null, false, null, null, null);
            var url = "/plans/edit-action?PlanActionGroupId=" + planActionGroupId + "&ActionSeq=1";
            var page = AsAdmin("GET", url, null, out _);
            Assert.DoesNotContain("Timeout (seconds):", page);

            AsAdmin("POST", url, PostBack(page, "Save Action", new NameValueCollection
            {
                [Regex.Match(page, "<input type=\"submit\" name=\"([^\"]+)\" value=\"Save Action\"").Groups[1].Value] = "Save Action",
                [Regex.Match(page, "name=\"([^\"]*txtSeconds)\"").Groups[1].Value] = "30"
            }), out _);

            Assert.Equal(30, ((TimedStep)Privobex.Serialization.Persistence.DeserializeFromPersistedObjectXml(DB.Plans_GetAction(actionGroupId, 1).Action_Configuration)).Timeout);
        }

        /// <summary>The form of a page posted back by its button of the text given: the page's hidden fields and the values given.</summary>
        private static NameValueCollection PostBack(string page, string button, NameValueCollection form)
        {
            form["__EVENTTARGET"] = Regex.Match(page, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\);return false;\">" + button).Groups[1].Value;
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] ??= HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            return form;
        }

        /// <summary>
        /// The older create-build page (no route reaches it; it runs as its own handler), opened for one release, rejects
        /// the current build of the release picked in its list, not of the one it was opened for.
        /// </summary>
        [Fact]
        public void OlderCreateBuildPage_AnotherReleasePicked_LeavesTheOpenedReleasesBuild()
        {
            var appId = DB.Applications_CreateApplication("older-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
            RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }] }.ToJson());
            DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
            DB.Releases_CreateOrUpdateRelease(appId, "2.0", "Release", null);
            var buildId = DB.Builds_CreateBuild<Data.TableTypes.DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;
            string Run(NameValueCollection form) => PageHost.Run(null, form == null ? "GET" : "POST", "/Applications/Builds/CreateNewBuild.aspx?applicationId=" + appId + "&releaseNumber=1.0", form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return (IHttpHandler)Activator.CreateInstance(Type.GetType("Privobex.BuildMaster.Web.WebApplication.Applications.Builds.CreateNewBuild, Privobex.BuildMaster.Web"), true);
            }, out _);
            var page = Run(null);

            Run(PostBack(page, "Create New Build", new NameValueCollection
            {
                [Regex.Match(page, "<input type=\"submit\" name=\"([^\"]+)\" value=\"Create New Build\"").Groups[1].Value] = "Create New Build",
                [Regex.Match(page, "<select[^>]*name=\"([^\"]+)\"[^>]*>(?:(?!</select>)[\\s\\S])*value=\"2.0\"").Groups[1].Value] = "2.0"
            }));

            Assert.Equal(Domains.BuildStatus.Active, DB.Builds_GetBuildById(buildId).BuildStatus_Name);
            Assert.Single(DB.Builds_GetBuilds(appId, "2.0", null, null));
        }

        /// <summary>The script list shows a directory raft's items beside the others; a script opens in its editor and can be deleted.</summary>
        [Fact]
        public void ScriptsPage_ListsTheItemsOfADirectoryRaft()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "raft-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, "Plans"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(path, "Plans", "FromDirectory.otter"), "Log-Information hello;");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, "Scripts"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(path, "Scripts", "FromDirectory.ps1"), "Write-Host hello");
            var raftId = DB.Rafts_CreateOrUpdateRaft("dir-" + Guid.NewGuid().ToString("N").Substring(0, 8), null,
                Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new Privobex.Extensions.RaftRepositories.DirectoryRaftRepository2 { RepositoryPath = path }));
            try
            {
                var page = AsAdmin("GET", "/scripts/all", null, out int status);
                Assert.Contains("FromDirectory.otter", page);
                Assert.Equal(200, status);
                // a script opens in the script editor and has its delete link
                Assert.Matches("href=\"/scripts/edit\\?ScriptId=[^\"]*FromDirectory.ps1\">FromDirectory.ps1</a>", page);
                Assert.Matches("href=\"/plans/delete\\?PlanId=[^\"]*FromDirectory.ps1\"", page);
            }
            finally
            {
                DB.Rafts_DeleteRaft(raftId);
            }
        }

        /// <summary>The raw raft item editor, opened for an item that does not exist, says so.</summary>
        [Fact]
        public void EditRaftItemPage_ForAMissingItem_SaysItDoesNotExist()
        {
            var id = new RaftItemId(RaftId.DefaultRaftId, ApplicationId.Global, RaftItemType.Plan, "missing-" + Guid.NewGuid().ToString("N").Substring(0, 10));

            var page = AsAdmin("GET", "/rafts/items/edit?RaftItemId=" + Uri.EscapeDataString(id.ToString()), null, out int status);

            Assert.Equal(200, status);
            Assert.Contains("The raft item does not exist.", page);
        }

        /// <summary>A global module is listed on the Global Modules page, and its delete link deletes it.</summary>
        [Fact]
        public void GlobalModulesPage_ListsAModuleItsDeleteLinkDeletes()
        {
            var id = new RaftItemId(RaftId.DefaultRaftId, null, RaftItemType.Module, "mod-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            RaftItems.WriteItem(id, "module " + id.ItemName + " { }");
            var delete = HttpUtility.HtmlDecode(Regex.Match(AsAdmin("GET", "/modules", null, out _), "href=\"(/plans/delete[^\"]*" + id.ItemName + ")\"").Groups[1].Value);

            AsAdmin("POST", delete, PostBack(AsAdmin("GET", delete, null, out _), "Delete Plan", new NameValueCollection()), out _);

            Assert.False(RaftItems.GetItem(id).Exists);
        }

        /// <summary>A module created from an application's Modules tab is the application's raft module, listed there linked to its editor.</summary>
        [Fact]
        public void ApplicationModulesTab_CreateModule_ListsTheApplicationsRaftModule()
        {
            var name = "mod-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var tab = "/applications/" + DB.Applications_CreateApplication("app" + name).Value + "/modules";
            var create = HttpUtility.HtmlDecode(Regex.Match(AsAdmin("GET", tab, null, out _), "href=\"([^\"]+)\"[^>]*>Create Module<").Groups[1].Value);
            var page = AsAdmin("GET", create, null, out _);

            AsAdmin("POST", create, PostBack(page, "Create +Module", new NameValueCollection { [Regex.Match(page, "type=\"text\"[^>]* name=\"([^\"]+)\"").Groups[1].Value] = name }), out _);

            Assert.Matches("href=\"/plans/editor[^\"]*Module%3a%3a" + name + "\"", AsAdmin("GET", tab, null, out _));
        }

        /// <summary>The operations reference at its .zip URL is a zip of its items' pages, not a redirect to the listing.</summary>
        [Fact]
        public void OperationsReference_AtItsZipUrl_IsAZipOfTheItemsPages()
        {
            var body = AsAdmin("GET", "/reference/operations.zip", null, out int status);

            Assert.Equal(200, status);
            Assert.StartsWith("PK", body);
            Assert.Contains("general/sleep.htm", body);
        }

        /// <summary>An operation's script usage on the operations reference keeps its last argument's "]" and loses the trailing comma.</summary>
        [Fact]
        public void OperationsReference_ScriptUsage_EndsWithTheLastArgument()
        {
            var body = AsAdmin("GET", "/reference/operations", null, out _);

            Assert.Contains("[FailIfCannotCreate: &lt;true/false&gt;]" + Environment.NewLine + ");", body);
        }

        [Privobex.Extensibility.ScriptAlias("Ensure-KeyedThing")]
        public sealed class KeyedOperation : Privobex.Extensibility.Operations.Operation
        {
            [Privobex.Extensibility.ScriptAlias("Size")]
            public int Size { get; set; }
            [Privobex.Extensibility.ScriptAlias("Name"), Privobex.Extensibility.Configurations.ConfigurationKey]
            public string Name { get; set; }
        }

        /// <summary>An operation's argument marked as its configuration key is documented as the unique key, and listed first.</summary>
        [Fact]
        public void OperationsReference_ArgumentMarkedAsTheKey_IsShownFirstAsTheUniqueKey()
        {
            var docItem = Type.GetType("Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Operations.OperationsListingPage+DocItem, Privobex.BuildMaster.Web");
            var item = docItem.GetMethod("Create", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { typeof(KeyedOperation) });
            var html = new System.IO.StringWriter();
            using (var writer = new Privobex.Web.SlimHtmlTextWriter(html))
                ((Privobex.Web.Controls.ISimpleControl)docItem.GetMethod("GetHtmRenderer").Invoke(item, new object[] { null })).WriteHtml(writer);

            Assert.Matches("🔑 </span><span>Name</span>.*Size", Regex.Replace(html.ToString(), "\\s+", " "));
            Assert.Contains("This argument is the unique key for this operation", html.ToString());
        }

        private static string AsAdmin(string verb, string url, NameValueCollection form, out int status, PageFreeHandler pages = null)
            => PageHost.Run(null, verb, url, form, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return (pages ?? Pages).GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out status);

        /// <summary>The module's own check of a mapped handler's privileges (it runs before the handler).</summary>
        private static void ValidateSecurityTasks(HttpContext context)
        {
            var app = new HttpApplication();
            typeof(HttpApplication).GetField("context", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, context);
            Type.GetType("Privobex.BuildMaster.Web.WebApplication.BuildMasterHttpModule, Privobex.BuildMaster.Web")
                .GetMethod("ValidateSecurityTasks", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { app });
        }

        private static string InputAfter(string page, string label)
        {
            var input = Regex.Match(page, Regex.Escape(label) + "</label>.*?<(?:input|textarea|select)[^>]*\\sname=\"([^\"]+)\"", RegexOptions.Singleline);
            Assert.True(input.Success, "No named input after " + label);
            return input.Groups[1].Value;
        }
    }
}
