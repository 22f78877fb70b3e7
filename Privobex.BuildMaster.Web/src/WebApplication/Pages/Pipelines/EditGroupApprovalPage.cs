/*
 * Builds the modal form that adds a group approval to one stage's gate in the pipeline being
 * edited, or edits an existing one when Index is given. It reads the working pipeline from
 * PipelineEditorPage and prefills a group picker, an integer count box and a description box. On
 * Save it puts a new GroupApproval into that stage's GroupApprovals list and writes the working
 * copy back through SaveWorkingPipelineAndClose. StageName must name an existing stage; otherwise
 * the window closes without a form.
 */
using System;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Rafts;
using Privobex.Security;
using RaftItemId = Privobex.BuildMaster.Rafts.RaftItemId;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/edit-manual-approval-group")]
    [PageTitle("Create Group Approval")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelineManage)]
    internal sealed class EditGroupApprovalPage : PipelineEditorPage
    {
        /// <summary>
        /// Produces the page link: leaving index null gives create mode, while an index opens the
        /// group approval at that position for editing.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, string stageName, int? index = null)
        {
            return HttpArgumentProvider.BuildUrl<EditGroupApprovalPage>(Arg("PipelineId", pipelineId), Arg("StageName", stageName), Arg("Index", index));
        }

        [QueryStringArgument]
        public string StageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? Index { get; set; }

        protected override void CreateChildControls()
        {
            // The working pipeline is null when its load threw, and TryGetStage yields null for an
            // unknown stage name; in either case no form is built and the modal is closed.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.StageName);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }

            var existingName = (string)null;
            var existingDescription = (string)null;
            // A new group approval starts at one required user.
            var existingUserCount = 1;
            if (this.Index != null)
            {
                this.Title = "Edit Group Approval";

                // Index is used directly here, so it must point at an existing entry in
                // GroupApprovals for the edit form to prefill.
                var approval = stage.Gate.GroupApprovals[this.Index.Value];
                existingName = approval.Name;
                existingDescription = approval.Description;
                existingUserCount = approval.Count;
            }

            var txtPrincipal = new PrincipalPicker
            {
                PrincipalTypeFilter = PrincipalPickerFilter.Group,
                SelectedPrincipal = existingName
            };

            var txtUserCount = new ValidatingTextBox
            {
                Required = true,
                Type = System.Web.UI.WebControls.ValidationDataType.Integer,
                Text = existingUserCount.ToString()
            };
            var txtDescription = new ValidatingTextBox
            {
                DefaultText = "e.g. test engineer double-check, SOX executive sign-off, public release notes verified",
                Text = existingDescription
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            btnSave.Click += (s, e) =>
            {
                // The stage is looked up again on the same cached working pipeline, so the list
                // changed below is the one that SaveWorkingPipelineAndClose serialises.
                var approvals = this.WorkingPipeline.Stages.TryGetStage(this.StageName).Gate.GroupApprovals;

                var approval = new GroupApproval();
                approval.Name = txtPrincipal.SelectedPrincipal;
                // The second argument to AH.CoalesceString is a sentence built from the raw form
                // values; with a count of 2 and the group QA it reads 'Build must be approved by 2
                // member(s) of the QA group.'
                approval.Description = AH.CoalesceString(txtDescription.Text, "Build must be approved by " + txtUserCount.Text + " member(s) of the " + txtPrincipal.SelectedPrincipal + " group.");
                // Parsing expects the integer that the count box is configured to require.
                approval.Count = int.Parse(txtUserCount.Text);

                // An Index inside the list replaces that entry in place, and a missing or
                // out-of-range Index appends instead; with 3 entries, Index 1 overwrites the
                // second and Index 5 adds a fourth.
                if (this.Index != null && this.Index.Value >= 0 && this.Index.Value < approvals.Count)
                    approvals[this.Index.Value] = approval;
                else
                    approvals.Add(approval);

                this.SaveWorkingPipelineAndClose();
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Group:", txtPrincipal),
                new SlimFormField("User approvals required:", txtUserCount),
                new SlimFormField("Description:", txtDescription),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
