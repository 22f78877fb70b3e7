/*
 * Modal page that creates a new workflow for an application. It loads the application's existing
 * workflows once and uses them to prefill a free name, reject duplicate names, and decide from the
 * license whether the form may be used at all. On a valid postback the save handler stores the
 * workflow from the name and four checkboxes, then closes the modal and points the opener at the
 * workflows overview page.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ApplicationCanonicalUrl("/workflows/workflow/add")]
    [SecuredTaskRequired(SecuredTask.WorkflowManage)]
    [ModalPage(Width = 700)]
    [PageTitle("Create Workflow")]
    internal sealed class AddWorkflowPage : ApplicationPageBase
    {
        public override ResourceVersion TargetClientResourceVersion { get { return PrivobexLibCR.Versions.jq161; } }

        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<AddWorkflowPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // This single list serves the default name, the duplicate-name validator and the
            // license check below.
            var workflows = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, "Y").Execute();

            // The default name is the first of Standard and Emergency not already in use, compared
            // case-insensitively. For example, an existing workflow named "standard" gives
            // "Emergency", and if both names are taken the box is left empty, which Required then
            // rejects.
            var txtName = new ValidatingTextBox
            {
                Required = true,
                Width = 200,
                MaxLength = 20,
                Text = !workflows.Any(w => string.Equals(w.Workflow_Name, "Standard", StringComparison.OrdinalIgnoreCase)) ? "Standard" :
                    !workflows.Any(w => string.Equals(w.Workflow_Name, "Emergency", StringComparison.OrdinalIgnoreCase)) ? "Emergency" :
                    string.Empty
            };
            // Fails on blank input or when the entered name matches an existing workflow ignoring
            // case, so "STANDARD" is refused if "Standard" exists.
            txtName.ServerValidate += delegate(object s, System.Web.UI.WebControls.ServerValidateEventArgs e)
            {
                e.IsValid = !string.IsNullOrWhiteSpace(e.Value) && !workflows.Any(w => string.Equals(w.Workflow_Name, txtName.Text, StringComparison.OrdinalIgnoreCase));
            };

            var chkAutoIncrementRelease = new System.Web.UI.WebControls.CheckBox
            {
                Checked = true,
                Text = "Auto-Increment Release Number"
            };
            var chkEnforceWorkflowSequence = new System.Web.UI.WebControls.CheckBox
            {
                Checked = true,
                Text = "Enforce Workflow Step Sequence"
            };
            var chkAutoDeploy = new System.Web.UI.WebControls.CheckBox
            {
                Checked = true,
                Text = "Auto-Deploy Release"
            };
            var chkAutoCancel = new System.Web.UI.WebControls.CheckBox
            {
                Checked = true,
                Text = "Auto-Cancel Earlier Releases"
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Create Workflow"
            };
            btnSave.Click += (s, e) =>
                {
                    // The save only runs when page validation passed, and that includes the
                    // duplicate-name check.
                    if (this.IsValid)
                    {
                        // The argument order differs from the form order, and the enforce-sequence
                        // flag is sent inverted: a checked box passes "N" and an unchecked one
                        // passes "Y".
                        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(
                            null,
                            this.ApplicationId,
                            txtName.Text,
                            "Y",
                            chkAutoIncrementRelease.Checked ? "Y" : "N",
                            chkAutoDeploy.Checked ? "Y" : "N",
                            chkEnforceWorkflowSequence.Checked ? "N" : "Y",
                            chkAutoCancel.Checked ? "Y" : "N"
                        ).Execute().Value;

                        // The overview URL carries the entered name along with the application id.
                        this.CloseModalWindow(WorkflowsOverviewPage.BuildUrl(this.ApplicationId, txtName.Text));
                    }
                };

            // True when the license allows unlimited workflows or the application has none yet.
            // For example, a limited license with one existing workflow gives false, which shows
            // the error box and hides the save buttons.
            var maxReached = LicensingInformation.Instance.WorkflowsUnlimited == true || !workflows.Any();

            // The error box and the button container take opposite visibility from maxReached, so
            // exactly one of them renders; the form fields are always added.
            this.MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Error,
                    Visible = !maxReached,
                    Controls =
                    {
                        new System.Web.UI.LiteralControl("The current license does not permit more than one workflow per application.")
                    }
                },
                new SlimFormField("Workflow Name", txtName),
                new SlimFormField("Promotion Eligibility", chkEnforceWorkflowSequence)
                {
                    HelpText = "Check this box if build promotions should only happen in the same order as defined by the workflow steps."
                },
                new SlimFormField("Release Cancellation", chkAutoCancel)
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
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
                {
                    Visible = maxReached
                }
            );
        }
    }
}
