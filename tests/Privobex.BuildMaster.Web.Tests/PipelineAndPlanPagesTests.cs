using System;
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
    /// <summary>Pipeline, plan and text template pages as the program routes them, as Admin, on the schema's database.</summary>
    public sealed class PipelineAndPlanPagesTests
    {
        private static string Get(string url)
        {
            BuildMasterSdkConfig.Initialize();
            var web = System.Reflection.Assembly.Load("Privobex.BuildMaster.Web");
            var pages = (PageFreeHandler)Activator.CreateInstance(web.GetType("Privobex.BuildMaster.Web.WebApplication.PageFree.BuildMasterPageFreeHandler"), web);
            var html = PageHost.Run(null, "GET", url, null, ctx =>
            {
                WebUserContext.SetUser(BuiltInDirectory.GetUser("Admin"));
                return pages.GetHttpHandler(new GetHandlerParams(ctx, null, null, null));
            }, out int status);
            Assert.True(status == 200, html);
            return html;
        }

        [Fact]
        public void PipelineOverview_ShowsBothStagesOfAPipelineSavedWithTargetsAndOptions()
        {
            var name = "pipe-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            var id = new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Pipeline, "Release");
            RaftItems.WriteItem(id, "{\"Name\":\"Release\",\"PostDeploymentOptions\":{\"DeployRelease\":false},\"Stages\":[{\"Name\":\"Integration\",\"Targets\":[{\"PlanName\":\"Deploy\"}]},{\"Name\":\"Production\"}]}");

            var html = Get("/pipelines/pipeline?PipelineId=" + Uri.EscapeDataString(id.ToString()));

            Assert.Contains("Integration Stage", html);
            Assert.Contains("Production Stage", html);
            Assert.Contains(">Deploy<", html);
        }

        [Fact]
        public void GlobalPlans_ListsAGlobalPlanOfTheRaft()
        {
            var name = "plan-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            RaftItems.WriteItem(new RaftItemId(RaftId.DefaultRaftId, ApplicationId.Global, RaftItemType.Plan, name), "Log-Information hi;");

            Assert.Contains(">" + name + "</a>", Get("/plans"));
        }

        [Fact]
        public void ApplicationPlansTab_LeadsToTheApplicationsPlansWithTheirEditorLinks()
        {
            var name = "plans-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var appId = DB.Applications_CreateApplication(name).Value;
            ApplicationCache.Invalidate();
            RaftItems.WriteItem(new RaftItemId(RaftId.DefaultRaftId, appId, RaftItemType.Plan, "Deploy"), "Log-Information hi;");

            var plansTab = System.Text.RegularExpressions.Regex.Match(Get("/applications/" + appId + "/modules"), "<a href=\"([^\"]+)\">Plans</a>").Groups[1].Value;

            Assert.Contains("href=\"/plans/editor?PlanId=Default%3a%3a" + name + "%3a%3aPlan%3a%3aDeploy\"", Get(plansTab));
        }

        /// <summary>The legacy deployment plan editor (reached after "Create Deployment Plan") opens with its template and script call.</summary>
        [Fact]
        public void LegacyPlanEditor_OpensWithItsTemplate()
        {
            var planId = DB.Plans_CreateOrUpdateDeploymentPlan("legacy-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;

            var html = Get("/administration/plans/edit-plan?DeploymentPlanId=" + planId);

            Assert.Contains("class=\"bm-plan-editor\"", html);
            Assert.Contains("BmGlobalDeploymentPlanEditor({\"id\":" + planId, html);
        }

        [Fact]
        public void GlobalTextTemplates_ListsAGlobalTextTemplateOfTheRaft()
        {
            var name = "tt-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            RaftItems.WriteItem(new RaftItemId(RaftId.DefaultRaftId, ApplicationId.Global, RaftItemType.TextTemplate, name), "Hello $Name");

            Assert.Contains(">" + name + "</a>", Get("/administration/scripts/text-templates"));
        }
    }
}
