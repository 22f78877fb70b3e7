/*
 * Builds the modal form that adds or edits a single-user approval on one stage's gate in the
 * pipeline being edited. It works like the group approval form but has no count box. A user picker
 * and a description box are prefilled when Index points at an existing UserApproval. Save puts a
 * new UserApproval into the stage's list and writes the working pipeline to the editor's temp
 * file.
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
    [CanonicalUrl("/pipelines/edit-manual-approval-user")]
    [PageTitle("Create User Approval")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelineManage)]
    internal sealed class EditUserApprovalPage : PipelineEditorPage
    {
        public static string BuildUrl(RaftItemId pipelineId, string stageName, int? index = null)
        {
            return HttpArgumentProvider.BuildUrl<EditUserApprovalPage>(Arg("PipelineId", pipelineId), Arg("StageName", stageName), Arg("Index", index));
        }

        [QueryStringArgument]
        public string StageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? Index { get; set; }

        protected override void CreateChildControls()
        {
            // A null working pipeline, which means its load failed, or an unknown stage name
            // closes the modal before any controls are created.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.StageName);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }

            var existingName = (string)null;
            var existingDescription = (string)null;
            if (this.Index != null)
            {
                this.Title = "Edit User Approval";

                // The edit prefill indexes UserApprovals directly, so Index must refer to an
                // existing entry.
                var approval = stage.Gate.UserApprovals[this.Index.Value];
                existingName = approval.Name;
                existingDescription = approval.Description;
            }

            var txtPrincipal = new PrincipalPicker
            {
                PrincipalTypeFilter = PrincipalPickerFilter.User,
                SelectedPrincipal = existingName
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
                // The stage is read again from the cached working pipeline, so the change lands in
                // the same object that is later serialised to the working file.
                var approvals = this.WorkingPipeline.Stages.TryGetStage(this.StageName).Gate.UserApprovals;
                var approval = new UserApproval
                {
                    Name = txtPrincipal.SelectedPrincipal,
                    Description = AH.CoalesceString(txtDescription.Text, "Build must be approved by " + txtPrincipal.SelectedPrincipal + " before it is promoted.")
                };

                // An absent Index or one outside the list appends a new entry instead of replacing
                // one; for example, Index 4 on a two-entry list adds a third entry.
                if (this.Index != null && this.Index.Value >= 0 && this.Index.Value < approvals.Count)
                    approvals[this.Index.Value] = approval;
                else
                    approvals.Add(approval);

                this.SaveWorkingPipelineAndClose();
            };

            this.MainContent.Add(
                new SlimFormField("User:", txtPrincipal),
                new SlimFormField("Description:", txtDescription),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
