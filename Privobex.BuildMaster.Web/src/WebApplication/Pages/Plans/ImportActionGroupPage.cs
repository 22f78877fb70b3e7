/*
 * Imports an existing action group into the current deployment plan as a modal page, either by
 * linking it or by copying it. The optional Link query argument picks the mode and sets the title
 * and button text. On postback, the button's click handler reads the picker's selection and calls
 * Util.Plans to link or copy the group. It then closes the modal.
 */
using System;
using Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans;
using Privobex.Documentation;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/import-action-group")]
    [Tag("deployment-plans")]
    [Tag("actions")]
    [ModalPage]
    internal sealed class ImportActionGroupPage : DeploymentPlanPageBase
    {
        [YNQueryStringArgument(IsOptional = true)]
        public bool? Link { get; set; }

        public static string BuildUrl(int? deploymentPlanId = null, int? workflowId = null, int? workflowStepSequence = null, bool? link = null)
        {
            return BuildBaseUrl<ImportActionGroupPage>(
                Arg("DeploymentPlanId", deploymentPlanId),
                Arg("WorkflowId", workflowId),
                Arg("WorkflowStepSequence", workflowStepSequence),
                Arg("Link", link)
            );
        }

        protected override void CreateChildControls()
        {
            // Only an explicit true selects link mode; a missing argument (null) and false both
            // mean copy.
            this.Title = this.Link == true ? "Import Action Group as Link" : "Import Action Group as Copy";

            var ctlActionGroupPicker = new ActionGroupPicker();

            // The handler runs on postback after the picker has restored its selection, so it
            // reads the chosen group at click time and not when the page is built.
            var btnImportActionGroup = new PostBackButtonLink { InnerText = this.Link == true ? "Link" : "Import" };
            btnImportActionGroup.Click += (s, e) =>
            {
                // With nothing selected the click does nothing, and the modal stays open for
                // another choice.
                if (ctlActionGroupPicker.SelectedDeploymentPlanActionGroupId == null) return;

                if (this.Link == true)
                    Util.Plans.LinkActionGroup(ctlActionGroupPicker.SelectedDeploymentPlanActionGroupId.Value, this.DeploymentPlanId);
                else
                    Util.Plans.CopyActionGroup(ctlActionGroupPicker.SelectedDeploymentPlanActionGroupId.Value, this.DeploymentPlanId);

                this.CloseModalWindow(false);
            };

            this.MainContent.Add(
                new SlimFormField("From:", ctlActionGroupPicker),
                new ActionButtonContainer(
                    btnImportActionGroup,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
