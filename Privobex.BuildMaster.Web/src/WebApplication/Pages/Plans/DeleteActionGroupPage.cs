/*
 * Shows a modal confirmation for deleting one plan action group, and deletes it through
 * DB.Plans_DeleteDeploymentPlanActionGroup when the user clicks the delete button, then closes the
 * modal. The group comes from the inherited PlanActionGroup property. If that property is null,
 * only an error box is rendered and no delete button exists, so no deletion can be posted. The
 * title and warning text are built from the group's ActionGroup_Name and its
 * DeploymentPlanActionGroup_Count.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/delete-action-group")]
    [ModalPage]
    [Tag(Tags.DeploymentPlans, Tags.Actions)]
    internal sealed class DeleteActionGroupPage : PlanActionGroupPageBase
    {
        /// <summary>
        /// Puts the group ID in the PlanActionGroupId query argument, which is the value the delete
        /// handler later passes to the database.
        /// </summary>
        public static string BuildUrl(int planActionGroupId) => BuildBaseUrl<DeleteActionGroupPage>(Arg(nameof(PlanActionGroupId), planActionGroupId));

        protected override void CreateChildControls()
        {
            var plan = this.PlanActionGroup;
            if (plan == null)
            {
                this.MainContent.Add(new InfoBox(InfoBoxType.Error, new P("Plan Action Group (ID=" + this.PlanActionGroupId + ") does not exist.")));
                return;
            }
            // FormatActionGroupName supplies its own trailing space, so no separator is added
            // here.
            this.Title = "Delete " + FormatActionGroupName(plan) + "Action Group";
            var btnRemoveService = new PostBackButtonLink { InnerText = "Delete Action Group" };
            btnRemoveService.Click += (s, e) =>
            {
                // Deletion happens only when this button posts back, and it uses PlanActionGroupId
                // from the query string rather than any field of the loaded object.
                DB.Plans_DeleteDeploymentPlanActionGroup(this.PlanActionGroupId);

                CloseModalWindow();
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new P("Deleting an action group is permanent and therefore cannot be undone. Are you sure you want to delete this action group?",
                        new LiteralControl((plan.DeploymentPlanActionGroup_Count > 1) ? "<br /><br /><strong>Note:</strong> deleting this action group will not affect the other deployment plans that share this plan." : string.Empty)
                    )
                ),
                new ActionButtonContainer(btnRemoveService, new CloseModalButtonLink())
            );
        }

        private static string FormatActionCount(int count)
        {
            if (count > 0)
                return " and the " + count + " action" + (count > 1 ? "s" : "") + " within it";

            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string for a null or empty name, otherwise the quoted name plus a
        /// space. A group named Deploy gives the title Delete "Deploy" Action Group, and an unnamed
        /// group gives Delete Action Group.
        /// </summary>
        private static string FormatActionGroupName(DeploymentPlanActionGroups_Extended plan)
        {
            if (string.IsNullOrEmpty(plan.ActionGroup_Name))
                return string.Empty;
                
            return string.Format("\"{0}\" ", plan.ActionGroup_Name);
        }
    }
}
