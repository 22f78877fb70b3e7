/*
 * Shows a modal confirmation for deleting a single action, identified by its action group ID and
 * its ActionSequence within that group, and deletes it through DB.Plans_DeleteAction when the user
 * confirms. A lazily built ActionInfo holds the action's short description and whether its group
 * is shared. Both the title and the warning read from it. When no action matches the sequence, the
 * page renders nothing.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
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
    [CanonicalUrl("/plans/delete-action")]
    [ModalPage]
    [Tag(Tags.Actions, Tags.DeploymentPlans)]
    internal sealed class DeleteActionPage : PlanActionGroupPageBase
    {
        /// <summary>
        /// Computed at most once per page instance, the first time CreateChildControls reads Value.
        /// Null means no action with the requested sequence exists.
        /// </summary>
        private Lazy<ActionInfo> action;

        public DeleteActionPage()
        {
            this.action = new Lazy<ActionInfo>(() =>
            {
                var actionGroup = this.PlanActionGroup;
                // Matches on Action_Sequence alone within the inherited Actions collection.
                // FirstOrDefault gives null when no row has that sequence, for example
                // ActionSequence 4 when the actions are numbered 1, 2 and 3.
                var action = this.Actions.FirstOrDefault(a => a.Action_Sequence == this.ActionSequence);
                if (action == null)
                    return null;

                return new ActionInfo
                {
                    Name = action.Short_Description,
                    Shared = actionGroup.DeploymentPlanActionGroup_Count > 1
                };
            });
        }

        [QueryStringArgument]
        public int ActionSequence { get; set; }

        public static string BuildUrl(int planActionGroupId, int actionSequence) => BuildBaseUrl<DeleteActionPage>(Arg(nameof(PlanActionGroupId), planActionGroupId), Arg(nameof(ActionSequence), actionSequence));

        protected override void CreateChildControls()
        {
            // With no matching action the page adds no controls, so there is no delete button to
            // post back.
            if (this.action.Value == null)
                return;

            this.Title = "Delete \"" + this.action.Value.Name + "\" Action?";

            var btnDelete = new PostBackButtonLink { InnerText = "Delete Action" };
            btnDelete.Click += (s, e) =>
            {
                // Deletes by the same group ID and sequence pair that located the action for
                // display.
                DB.Plans_DeleteAction(this.PlanActionGroupId, this.ActionSequence);
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, new P(
                   "Deleting an action is permanent and therefore cannot be undone. Are you sure you want to delete the \"" + this.action.Value.Name + "\" action?",
                    new System.Web.UI.LiteralControl(this.action.Value.Shared ? "<br /><br /><strong>Note:</strong> this action is shared by other deployment plans. Deleting the action from this action group will also delete the action from all its other shared groups." : string.Empty)
                )),
                new ActionButtonContainer(btnDelete, new CloseModalButtonLink())
            );
        }

        private sealed class ActionInfo
        {
            public string Name { get; set; }
            public bool Shared { get; set; }
        }
    }
}
