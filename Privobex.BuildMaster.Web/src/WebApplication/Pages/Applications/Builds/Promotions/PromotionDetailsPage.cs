using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions
{
    /// <summary>
    /// Modal dialog showing one promotion of a build: its stage and status, who promoted it and when,
    /// its notes, and the deployments it started.
    /// </summary>
    [ModalPage]
    [CanonicalUrl("/builds/promotion-details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationAccess)]
    internal sealed class PromotionDetailsPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// Read once per request, shared by the security check and the page controls.
        /// </summary>
        private readonly Lazy<BuildPromotions_Extended> getPromotion;

        public PromotionDetailsPage()
        {
            this.getPromotion = new Lazy<BuildPromotions_Extended>(() => DB.Builds_GetPromotion(this.PromotionId) ?? throw new ArgumentException("Invalid promotion."));
        }

        [QueryStringArgument]
        public int PromotionId { get; set; }

        int? ISecuredByApplication.ApplicationId => this.getPromotion.Value.Application_Id;

        public static string BuildUrl(int promotionId) => HttpArgumentProvider.BuildUrl<PromotionDetailsPage>(Arg(nameof(PromotionId), promotionId));

        protected override void CreateChildControls()
        {
            var promotion = this.getPromotion.Value;
            this.Title = "Build " + promotion.Build_Number + " to " + promotion.PipelineStage_Name;

            var executions = DB.Builds_GetStageExecutions(promotion.Build_Id)
                .Where(e => e.Promotion_Id == promotion.Promotion_Id)
                .OrderByDescending(e => e.ExecutionStart_Date)
                .ToList();

            this.MainContent.Add(
                new SlimFormField("Stage:", promotion.PipelineStage_Name),
                new SlimFormField("Status:", promotion.PromotionStatus_Name + ((bool)promotion.Forced_Indicator ? " (forced)" : string.Empty)),
                new SlimFormField("Promoted:", WUtil.FormatUtcDateTime(promotion.Promoted_Date) + " by " + promotion.PromotedBy_Name),
                new SlimFormField("Notes:", promotion.Comments_Text ?? "None"),
                new SlimFormField(
                    "Deployments:",
                    executions.Count == 0
                        ? new P("This promotion has no deployments.")
                        : new Ul(
                            from e in executions
                            select new Li(
                                new A(ExecutionDetailsPage.BuildUrl(e.Execution_Id), WUtil.FormatUtcDateTime(e.ExecutionStart_Date)) { Target = "_top" }
                            )
                        )
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
