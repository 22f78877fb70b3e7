/*
 * Runs the modal dialog that edits an existing plan's name and its environment association. The
 * plan is fetched lazily at most once per page instance. That single fetch is shared by the
 * ApplicationId and EnvironmentId scope properties and by CreateChildControls. The environment
 * list offers a "not specified" entry followed only by environments where the user may manage plan
 * definitions for the plan's application. Updating writes back the new name and environment,
 * passes the stored plan bytes through unchanged, and then closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage]
    [CanonicalUrl("/plans/edit-details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Plans_ManageDefinition)]
    internal sealed class EditPlanDetailsPage : BuildMasterSimplePage, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// The factory reads PlanId when Value is first evaluated, not when the page is
        /// constructed. A missing plan is cached as null.
        /// </summary>
        private Lazy<Plans_Extended> getPlan;

        public EditPlanDetailsPage()
        {
            this.getPlan = new Lazy<Plans_Extended>(() => DB.Plans_GetPlan(this.PlanId));
        }

        public static string BuildUrl(int planId)
        {
            return HttpArgumentProvider.BuildUrl<EditPlanDetailsPage>(Arg("PlanId", planId));
        }

        [QueryStringArgument]
        public int PlanId { get; set; }
        /// <summary>
        /// This is null when the plan is missing or has no environment, and likewise for
        /// ApplicationId below.
        /// </summary>
        public int? EnvironmentId => this.getPlan.Value?.Environment_Id;
        public int? ApplicationId => this.getPlan.Value?.Application_Id;

        protected override void CreateChildControls()
        {
            var plan = this.getPlan.Value;
            // Both the scope properties and this check use the same cached lookup, so a missing
            // plan costs one query.
            if (plan == null)
                throw new InvalidOperationException($"Plan (ID={this.PlanId}) not found.");

            this.Title = $"Edit {plan.Plan_Name} Plan Details";
            var txtName = new SimpleInput
            {
                Value = plan.Plan_Name,
                ServerValidate = (plan.PlanType_Code == PlanTypes.Deployment) ? (Func<string, ValidationResults>)CommonNameValidator.Plan : CommonNameValidator.Module
            };

            // The leading entry has an empty value, which is what gets parsed when the user picks
            // "not specified".
            var ddlEnvironment = new SelectList(
                new[] { new SelectListItem("not specified", "") }.Concat(
                    from e in DB.Environments_GetEnvironments()
                    where WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ManageDefinition, null, plan.Application_Id, e.Environment_Id, null)
                    select new SelectListItem(e.Environment_Name, e.Environment_Id.ToString(), plan.Environment_Id == e.Environment_Id)
                )
            );

            var btnUpdate = new PostBackButtonLink(
                "Update Plan",
                (s, e) => 
                {
                    // The selected string is parsed here and passed on as Environment_Id.
                    var environmentId = AH.ParseInt(ddlEnvironment.SelectedValue);
                    DB.Plans_UpdatePlan(
                        Plan_Id: plan.Plan_Id,
                        Plan_Name: txtName.Value,
                        Plan_Bytes: plan.Plan_Bytes,
                        Environment_Id: environmentId
                    );

                    this.CloseModalWindow(true);
                }
            );

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Renaming a plan will cause any deployments using a pipeline that references this plan by name to fail.")
                ),
                new SlimFormField("Name:", txtName),
                new SlimFormField("Environment permission:", ddlEnvironment)
                {
                    HelpText = new LiteralHtml("Associating a plan with an environment is used to determine permissions for viewing " +
                        "and modifying the plan.<br /><br />For example, a plan assigned to \"Production\" cannot be viewed by a user " +
                        "who has a specific task denied that includes Plans_ViewContents.", false)
                },
                new ActionButtonContainer(
                    btnUpdate,
                    new CloseModalButtonLink { InnerText = "Cancel" }
                )
            );
        }
    }
}
