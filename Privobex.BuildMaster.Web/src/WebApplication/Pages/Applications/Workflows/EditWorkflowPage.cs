/*
 * Shows a modal page that edits a workflow's name and five yes/no settings. CreateChildControls
 * loads the workflow by WorkflowId and fills a text box and checkboxes from its "Y"/"N" indicator
 * columns. The save handler writes every value back through one create-or-update call and closes
 * the modal. The name validator rejects blank names and names that another workflow in the same
 * application already uses, ignoring case. The sequence checkbox is inverted: it is checked when
 * out-of-sequence promotions are not allowed, and it saves the opposite indicator.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [Tag("workflows")]
    [SecuredTaskRequired(SecuredTask.ManageWorkflows)]
    [ApplicationCanonicalUrl("/workflows/workflow/edit")]
    [ModalPage]
    internal sealed class EditWorkflowPage : WorkflowPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl(int applicationId, int workflowId)
        {
            // The workflow id goes in as the WorkflowId argument, alongside the application id.
            return BuildBaseUrl<EditWorkflowPage>(applicationId, Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            var workflow = StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.FirstOrDefault();
            // An unknown id stops the page before any editor controls exist.
            if (workflow == null) throw new ArgumentException("Invalid workflow ID.");

            this.Title = string.Format("Edit {0} Workflow", workflow.Workflow_Name);

            // Names longer than 20 characters cannot be typed into the box.
            var txtName = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 20,
                Text = workflow.Workflow_Name,
                Width = 200
            };
            // Leaves the edited workflow out of the comparison, so keeping the current name passes
            // validation. For example, renaming to "release" fails if another workflow in the
            // application is named "Release".
            txtName.ServerValidate += (s, e) =>
            {
                // no blank names, no names already in use by another workflow in this app
                var others = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, "Y").Execute()
                    .Where(w => w.Workflow_Id != workflow.Workflow_Id);

                // Blank or whitespace-only input fails even though Required is also set on the
                // box.
                e.IsValid = !string.IsNullOrWhiteSpace(e.Value)
                    && !others.Any(w => string.Equals(w.Workflow_Name, txtName.Text, StringComparison.OrdinalIgnoreCase));
            };

            var chkActive = new CheckBox
            {
                Text = "Active",
                Checked = (workflow.Active_Indicator == "Y"),
            };
            var chkAutoIncrementRelease = new CheckBox
            {
                Checked = (workflow.AutoIncrementRelease_Indicator == "Y"),
                Text = "Auto-Increment Release Number",
            };
            // Inverted mapping: a stored "N" for allowing out-of-sequence promotions shows as
            // checked "Enforce".
            var chkEnforceWorkflowSequence = new CheckBox
            {
                Checked = (workflow.AllowOutOfSequencePromotions_Indicator == "N"),
                Text = "Enforce Workflow Step Sequence",
            };
            var chkAutoDeploy = new CheckBox
            {
                Checked = (workflow.AutoDeployRelease_Indicator == "Y"),
                Text = "Auto-Deploy Release",
            };
            var chkAutoCancel = new CheckBox
            {
                Checked = (workflow.AutoCancelReleases_Indicator == "Y"),
                Text = "Auto-Cancel Earlier Releases",
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Workflow",
            };
            btnSave.Click += (s, e) =>
            {
                // A failed validation returns without saving and leaves the modal open.
                if (!IsValid)
                    return;

                // Each argument's position must match the procedure's parameters. The deploy flag
                // comes before the sequence flag here, and the sequence value is inverted back: a
                // checked box saves "N".
                StoredProcs.Workflows_CreateOrUpdateWorkflow(
                    this.WorkflowId,
                    workflow.Application_Id,
                    txtName.Text,
                    chkActive.Checked ? "Y" : "N",
                    chkAutoIncrementRelease.Checked ? "Y" : "N",
                    chkAutoDeploy.Checked ? "Y" : "N",
                    chkEnforceWorkflowSequence.Checked ? "N" : "Y",
                    chkAutoCancel.Checked ? "Y" : "N"
                ).Execute();

                // Runs only after the update call returns.
                this.CloseModalWindow(true);
            };

            // The on-screen order of the fields differs from the order in which the controls are
            // created.
            this.MainContent.Add(
                new SlimFormField("Workflow Name", txtName),
                new SlimFormField("Promotion Eligibility", chkEnforceWorkflowSequence)
                {
                    HelpText = "Check this box if build promotions should only happen in the same order as defined by the workflow steps."
                },
                new SlimFormField("Release Cancelation", chkAutoCancel)
                {
                    HelpText = "Check this box if earlier releases should be automatically canceled if a release with a higher sequence is deployed."
                },
                new SlimFormField("Automatic Release Close-Out", chkAutoDeploy)
                {
                    HelpText = "Check this box if a build and its release should be set to deployed status once it reaches its final environment in the workflow."
                },
                new SlimFormField("Automatic Release Creation", chkAutoIncrementRelease)
                {
                    HelpText = "Check this box if a new release should be created automatically when an earlier release is deployed and there are no other active releases."
                },
                new SlimFormField("Active", chkActive)
                {
                    HelpText = "Inactive workflows cannot be associated with new releases but will still be used for all old releases."
                },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
