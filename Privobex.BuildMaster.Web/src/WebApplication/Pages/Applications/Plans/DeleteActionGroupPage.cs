/*
 * Shows a modal confirmation for deleting one plan action group, identified by the query-string
 * id. A lazily loaded group row feeds the application and environment scope, the title and the
 * warning text, so the lookup procedure runs once per request. Nothing is deleted until the
 * button's post-back runs the delete procedure and closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.Modifiers;
using Privobex.Web.PageFree;
using Tables = Privobex.BuildMaster.Data.Tables;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [Tag("deployment-plans")]
    [Tag("actions")]
    [ModalPage]
    [SecuredTaskRequired(SecuredTask.Plans_ManagePlans)]
    [CanonicalUrl("/plans/delete-action-group")]
    internal sealed class DeleteActionGroupPage : CanonicalPageBase, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Lazy so the lookup runs at most once per request, and only after PlanActionGroupId has
        /// been bound from the query string; First() throws if the procedure returns no row for
        /// that id.
        /// </summary>
        private Lazy<Tables.PlanActionGroups_Extended> plan;

        public DeleteActionGroupPage()
        {
            this.plan = new Lazy<Tables.PlanActionGroups_Extended>(() => StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId).Execute().PlanActionGroups_Extended.First());
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;
        /// <summary>
        /// Scope values come from the loaded group row, so reading either one triggers the lookup.
        /// </summary>
        public int? ApplicationId => this.plan.Value.Application_Id;
        public int? EnvironmentId => this.plan.Value.Environment_Id;

        [QueryStringArgument]
        public int PlanActionGroupId { get; set; }

        public static string BuildUrl(int planActionGroupId) => CommonBuildMasterPageBase.BuildBaseUrl<DeleteActionGroupPage>(CommonBuildMasterPageBase.Arg(nameof(PlanActionGroupId), planActionGroupId));

        protected override void CreateChildControls()
        {
            var plan = this.plan.Value;
            // The name helper supplies its own trailing space: a group named Build gives Delete
            // "Build" Action Group, and an unnamed group gives Delete Action Group.
            this.Title = "Delete " + FormatActionGroupName(plan) + "Action Group";

            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Delete Action Group"
            };
            btnDelete.Click += (s, e) =>
            {
                StoredProcs.Plans_DeletePlanActionGroup(this.PlanActionGroupId).Execute();
                CloseModalWindow();
            };

            // The sentence combines both helpers, so group Build with 3 actions reads "...delete
            // the "Build" action group and the 3 actions within it?"; the sharing note is added
            // only when Plan_ActionGroup_Count is above 1, with null counted as 0.
            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Content =
                    {
                        new P(
                            string.Format("Deleting an action group is permanent and therefore cannot be undone. Are you sure you want to delete the {0}action group{1}?", FormatActionGroupName(plan), FormatActionCount(plan.Action_Count.GetValueOrDefault())),
                            new System.Web.UI.LiteralControl((plan.Plan_ActionGroup_Count ?? 0) > 1 ? "<br /><br /><strong>Note:</strong> deleting this action group will not affect the other deployment plans that share this plan." : string.Empty)
                        )
                    }
                },
                new ActionButtonContainer(btnDelete, new CloseModalButtonLink()));
        }

        /// <summary>
        /// Returns empty for a count of zero or less; 1 gives " and the 1 action within it" and 2
        /// gives " and the 2 actions within it".
        /// </summary>
        private static string FormatActionCount(int count)
        {
            return count > 0 ? " and the " + count + " action" + (count > 1 ? "s" : "") + " within it" : string.Empty;
        }

        private static string FormatActionGroupName(Tables.PlanActionGroups_Extended plan)
        {
            if (string.IsNullOrEmpty(plan.ActionGroup_Name))
                return string.Empty;
            return string.Format("\"{0}\" ", plan.ActionGroup_Name);
        }
    }
}
