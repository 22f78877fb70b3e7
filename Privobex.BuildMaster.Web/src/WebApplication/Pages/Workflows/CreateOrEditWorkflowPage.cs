/*
 * Builds the modal form for creating or editing a workflow: its name, color, sequence enforcement,
 * local-edit option and active flag. With a WorkflowId, the stored workflow fills the controls;
 * without one, the control defaults stand. Name validation queries the application's workflows and
 * rejects a case-insensitive duplicate, leaving out the workflow being edited. Save runs only when
 * page validation passed. It sends every field through one create-or-update stored procedure,
 * turning checkboxes into Y/N indicators, and closes the modal.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.ButtonLinks;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [ModalPage(Width = 650, Height = 300)]
    [PageTitle("Edit Workflow")]
    [Tag("workflows")]
    [CanonicalUrl("/workflows/edit")]
    internal sealed class CreateOrEditWorkflowPage : WorkflowsPageBase
    {
        public static string BuildUrl(int? applicationId = null, int? workflowId = null)
        {
            return BuildBaseUrl<CreateOrEditWorkflowPage>(Arg("ApplicationId", applicationId), Arg("WorkflowId", workflowId));
        }

        [QueryStringArgument(IsOptional=true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional=true)]
        public int? EditableFields { get; set; }

        protected override void CreateChildControls()
        {
            var txtName = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 50,
                ValidatorText = "Workflow names in the same application must be unique"
            };
            // The check only runs when ApplicationId is set; without it e.IsValid is not changed
            // here, so no uniqueness check is made.
            txtName.ServerValidate += (s, e) =>
            {
                if (this.ApplicationId != null)
                {
                    // The workflow being edited is filtered out, so saving it under its unchanged
                    // name is not reported as a duplicate.
                    var workflows = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, "Y", null).Execute()
                            .Where(w => w.Workflow_Id != this.WorkflowId);
                    // Blank names fail as well, and the comparison ignores case, so "Release"
                    // clashes with an existing "release".
                    e.IsValid = !string.IsNullOrWhiteSpace(e.Value) &&
                        !workflows.Any(
                            w => string.Equals(w.Workflow_Name, txtName.Text, StringComparison.OrdinalIgnoreCase)
                        );
                }
            };

            var txtColor = new ColorPicker
            {
                Width = 200
            };

            var chkActive = new CheckBox
            {
                Text = "This workflow is active, i.e. allowed to be assigned to releases",
                Checked = true
            };
            var chkEnforceWorkflowSequence = new CheckBox
            {
                Checked = true,
                Text = "Build promotions for releases assigned to this workflow must occur in the order defined by the workflow steps",
            };
            var chkAllowLocalEdit = new CheckBox
            {
                Text = "Allow this workflow to be edited from within any application that uses it",
            };

            Workflows_Extended workflow = null;
            if (this.WorkflowId != null)
            {
                // A WorkflowId that matches no workflow stops the page with ArgumentException
                // rather than opening an empty form.
                workflow = StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.FirstOrDefault();
                if (workflow == null)
                    throw new ArgumentException("Invalid workflow ID.");

                txtName.Text = workflow.Workflow_Name;
                chkActive.Checked = (workflow.Active_Indicator == "Y");
                // The checkbox is the inverse of the stored flag: "N" for out-of-sequence
                // promotions means enforcement is on, and Save applies the same inversion.
                chkEnforceWorkflowSequence.Checked = (workflow.AllowOutOfSequencePromotions_Indicator == "N");
                // The local-edit option is shown only for global workflows, and its SlimFormField
                // below copies this Visible value.
                chkAllowLocalEdit.Visible = (bool)(YNIndicator)workflow.Global_Indicator;
                chkAllowLocalEdit.Checked = workflow.AllowLocalChanges_Indicator;
                if (!string.IsNullOrEmpty(workflow.Color_Code))
                    txtColor.Text = '#' + workflow.Color_Code;
            }

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Workflow"
            };
            btnSave.Click += (s, e) =>
                {
                    // Stops the save if any validator failed, including the name-uniqueness check.
                    if (!this.IsValid) return;

                    StoredProcs.Workflows_CreateOrUpdateWorkflow(
                        workflowId: this.WorkflowId,
                        applicationId: this.ApplicationId,
                        workflowName: txtName.Text,
                        active: (YNIndicator)chkActive.Checked,
                        allowOutOfSequencePromotions: chkEnforceWorkflowSequence.Checked ? YNIndicator.No : YNIndicator.Yes,
                        colorCode: txtColor.Color != null ? txtColor.Text.TrimStart('#') : null,
                        global: (YNIndicator)chkAllowLocalEdit.Checked
                    ).Execute();
                    this.CloseModalWindow(true);
                };

            MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Color:", txtColor),
                new SlimFormField("Promotion eligibility:", chkEnforceWorkflowSequence),
                new SlimFormField("Allow local changes:", chkAllowLocalEdit) { Visible = chkAllowLocalEdit.Visible },
                new SlimFormField("Active:", chkActive),
                new ActionButtonContainer(
                    btnSave,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
