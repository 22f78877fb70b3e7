/*
 * Modal page that renames a plan. It loads the plan named by the PlanId query argument and shows a
 * name field filled with the current name. When the button is clicked, it saves the entered name
 * with the plan's existing bytes and closes the modal so that the parent page refreshes.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage, CanonicalUrl("/plans/rename")]
    internal sealed class RenamePlanPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int planId)
        {
            return HttpArgumentProvider.BuildUrl<RenamePlanPage>(Arg("PlanId", planId));
        }

        [QueryStringArgument]
        public int PlanId { get; set; }

        protected override void CreateChildControls()
        {
            // An unknown id stops the page with an exception before any controls are built.
            var plan = DB.Plans_GetPlan(this.PlanId);
            if (plan == null)
                throw new InvalidOperationException("Plan (ID=" + this.PlanId + ") not found.");

            this.Title = "Rename " + plan.Plan_Name + " Plan";

            var txtName = new SimpleInput { Value = plan.Plan_Name };
            var btnSave = new PostBackButtonLink(
                "Rename Plan",
                (s, e) =>
                {
                    // Passes the loaded Plan_Bytes back unchanged, so only the name is replaced,
                    // with whatever the field holds at postback.
                    DB.Plans_UpdatePlan(plan.Plan_Id, txtName.Value, plan.Plan_Bytes);
                    // The parent refreshes so that it shows the new name.
                    this.CloseModalWindow(refreshParent: true);
                });

            this.MainContent.Add(
                InfoBox.Warning(new P("Renaming a plan will cause any deployments using a pipeline that references this plan by name to fail.")),
                new SlimFormField("Name:", txtName),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink { InnerText = "Cancel" }
                )
            );
        }
    }
}
