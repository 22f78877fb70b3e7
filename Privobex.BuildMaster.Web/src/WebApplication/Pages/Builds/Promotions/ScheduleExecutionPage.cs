using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds.Promotions
{
    /// <summary>
    /// Deploys a promotion's stage again, now or at the time chosen.
    /// </summary>
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [PageTitle("Schedule Execution")]
    [CanonicalUrl("/executions/schedule")]
    [Tag("executions")]
    [SecuredTaskRequired(BuildMasterSecuredTask.StartBuild)]
    internal sealed class ScheduleExecutionPage : BuildMasterSimplePage, IScopedByApplication, IScopedByEnvironment
    {
        private readonly Lazy<BuildPromotions_Extended> promotion;

        public ScheduleExecutionPage()
        {
            this.promotion = new Lazy<BuildPromotions_Extended>(() => DB.Builds_GetPromotion(this.PromotionId));
        }

        [QueryStringArgument]
        public int PromotionId { get; set; }

        int? IScopedByApplication.ApplicationId => this.promotion.Value?.Application_Id;
        int? IScopedByEnvironment.EnvironmentId => this.promotion.Value?.Environment_Id;

        public static string BuildUrl(int promotionId) => HttpArgumentProvider.BuildUrl<ScheduleExecutionPage>(Arg("PromotionId", promotionId));

        protected override void CreateChildControls()
        {
            var promotion = this.promotion.Value ?? throw new InvalidOperationException("Promotion " + this.PromotionId + " does not exist.");
            this.Title = $"Re-Deploy {promotion.Application_Name} {promotion.Release_Number} Build {promotion.Build_Number} to {promotion.PipelineStage_Name}";

            var ctlExecutionTimePicker = new ExecutionTimePicker(false);

            var ctlSubmitButton = new PostBackButtonLink("Re-Deploy", () =>
            {
                var executionId = new BuildModel(promotion.Build_Id).DeployBuild(promotion.Promotion_Id, null, ctlExecutionTimePicker.SelectedExecutionStartTime);

                if (ctlExecutionTimePicker.ExecuteImmediately)
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                else
                    this.CloseModalWindow(BuildOverviewPage.BuildUrl(new ApplicationId(promotion.Application_Id), promotion.Build_Id));
            });

            this.MainContent.Add(
                new SlimFormField("Deployment time:", ctlExecutionTimePicker),
                new ActionButtonContainer(ctlSubmitButton, new CloseModalButtonLink())
            );
        }
    }
}
