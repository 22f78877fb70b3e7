/*
 * Shows a modal confirmation for deleting a single action, identified by its action group id plus
 * its sequence within that group. A lazily built ActionInfo holds the scope ids, display name and
 * shared flag from one stored-procedure call, and both the title and the warning read it. The
 * delete procedure runs only on the button's post-back, after which the modal closes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.Modifiers;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [SecuredTaskRequired(SecuredTask.Plans_ManagePlans)]
    [ModalPage]
    [CanonicalUrl("/plans/delete-action")]
    internal sealed class DeleteActionPage : CanonicalPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Built on first use so the group query runs once per request and only after both
        /// query-string arguments are bound.
        /// </summary>
        private Lazy<ActionInfo> action;

        public DeleteActionPage()
        {
            this.action = new Lazy<ActionInfo>(
                () =>
                {
                    var plan = StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute();
                    var pa = plan.PlanActionGroups_Extended.First();
                    // Matches the action by Action_Sequence inside the group's action list; First
                    // throws if that sequence is not present, just as the group lookup above
                    // throws when the group row is missing.
                    var act = plan.PlanActions_Extended.First(p => p.Action_Sequence == this.ActionSequence);

                    // Shared is true only for YNIndicator.Yes, and it decides whether the
                    // cross-group deletion note is shown.
                    return new ActionInfo
                    {
                        ApplicationId = pa.Application_Id,
                        EnvironmentId = pa.Environment_Id,
                        Name = act.ActionType_Name,
                        Shared = act.Shared_Indicator == YNIndicator.Yes
                    };
                }
            );
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }

        [QueryStringArgument]
        public int ActionSequence { get; set; }

        /// <summary>
        /// Implemented explicitly, so the scope ids are reachable only through the interfaces; each
        /// read forces the lazy lookup.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.action.Value.ApplicationId;
        int? IScopedByEnvironment.EnvironmentId => this.action.Value.EnvironmentId;

        public static string BuildUrl(int planActionGroupId, int actionSequence) => CommonBuildMasterPageBase.BuildBaseUrl<DeleteActionPage>(CommonBuildMasterPageBase.Arg(nameof(PlanActionGroupId), planActionGroupId), CommonBuildMasterPageBase.Arg(nameof(ActionSequence), actionSequence));

        protected override void CreateChildControls()
        {
            this.Title = string.Format("Delete \"{0}\" Action?", this.action.Value.Name);

            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Delete Action",
            };
            btnDelete.Click += (s, e) =>
            {
                // Deletes by group id and sequence, the same pair used to find the action for
                // display.
                StoredProcs.Plans_DeleteAction(this.PlanActionGroupId, this.ActionSequence)
                    .Execute();

                this.CloseModalWindow();
            };

            // The shared note warns that deletion also removes the action from every other group
            // sharing it; for an unshared action an empty literal is added instead.
            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Content =
                    {
                        new P(
                            string.Format("Deleting an action is permanent and therefore cannot be undone. Are you sure you want to delete the \"{0}\" action?", this.action.Value.Name),
                            new System.Web.UI.LiteralControl(this.action.Value.Shared ? "<br /><br /><strong>Note:</strong> this action is shared by other deployment plans. Deleting the action from this action group will also delete the action from all its other shared groups." : string.Empty)
                        )
                    }
                },
                new ActionButtonContainer(btnDelete, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Holds just the fields this page displays or scopes by, copied out of the group and
        /// action rows.
        /// </summary>
        private sealed class ActionInfo
        {
            public int ApplicationId { get; set; }
            public int EnvironmentId { get; set; }
            public string Name { get; set; }
            public bool Shared { get; set; }
        }
    }
}
