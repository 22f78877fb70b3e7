/*
 * Adds or edits one manual approval on a pipeline stage's gate, stored either in the gate's
 * user-approval list or its group-approval list. The query string names the stage, an optional
 * Index into one of those lists, and Group, which says which list Index points into.
 * CreateChildControls reads the existing item to prefill the form, then builds a type dropdown, a
 * user picker and a group picker, with client script showing only the picker that matches the
 * type. On save, an item whose type moved between the two lists is removed from its old list and
 * appended to the other; otherwise it is replaced at Index, or appended when creating. The working
 * pipeline is then saved and the modal closes.
 */
using System;
using System.Collections.Generic;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using PrincipalPicker = Privobex.BuildMaster.Web.Controls.PrincipalPicker;
using PrincipalPickerFilter = Privobex.BuildMaster.Web.Controls.PrincipalPickerFilter;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/edit-manual-approval")]
    [PageTitle("Create User Approval")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Pipeline_EditGeneralInfo)]
    internal sealed class EditManualApprovalPage : PipelineEditorPage
    {
        /// <summary>
        /// A null index opens the page in create mode, and group only matters when an index is
        /// given. For example, (id, "Test", 2, true) edits the third entry of the stage's
        /// GroupApprovals.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, string stageName, int? index = null, bool group = false)
        {
            return HttpArgumentProvider.BuildUrl<EditManualApprovalPage>(
                Arg("PipelineId", pipelineId),
                Arg("StageName", stageName),
                Arg("Index", index),
                Arg("Group", group)
            );
        }

        [QueryStringArgument]
        public string StageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? Index { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool Group { get; set; }

        protected override void CreateChildControls()
        {
            // A missing working pipeline and an unknown stage name both give null here, so the
            // modal closes before any control is built.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.StageName);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }

            string currentName = null;
            string currentDescription = null;
            UserApproval user = null;
            GroupApproval group = null;

            // Index set means edit mode, and Group picks the list it indexes, so the same number
            // can refer to a user approval or a group approval.
            if (this.Index != null)
            {
                this.Title = "Edit Manual Approval";

                if (this.Group)
                {
                    group = stage.Gate.GroupApprovals[this.Index.Value];
                    currentName = group.Name;
                    currentDescription = group.Description;
                }
                else
                {
                    user = stage.Gate.UserApprovals[this.Index.Value];
                    currentName = user.Name;
                    currentDescription = user.Description;
                }
            }

            // A group approval on the Everyone group shows as "any", any other group approval as
            // "group", and a user approval as "user"; when creating, none of the three items is
            // marked selected.
            var ddlType = new SelectList(
                new SelectListItem("Any user", "any", group?.Name == UserDirectory.EveryoneGroup.Name),
                new SelectListItem("Specific user...", "user", user != null),
                new SelectListItem("Member of group...", "group", group != null && group.Name != UserDirectory.EveryoneGroup.Name)
            )
            {
                ID = "ddlType"
            };

            // Both pickers start with the same current name; only the one matching the saved type
            // is read on save.
            var txtUsers = new PrincipalPicker
            {
                PrincipalTypeFilter = PrincipalPickerFilter.User,
                SelectedPrincipal = currentName
            };

            var txtGroups = new PrincipalPicker
            {
                PrincipalTypeFilter = PrincipalPickerFilter.Group,
                SelectedPrincipal = currentName
            };

            var txtDescription = new ValidatingTextBox
            {
                DefaultText = "e.g. test engineer double-check, SOX executive sign-off, public release notes verified",
                Text = currentDescription
            };

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += Save_Clicked;

            // The script toggles divUsers and divGroup from ddlType's value and fires change once
            // so the first render already hides the unused picker; it relies on these IDs reaching
            // the page unchanged.
            base.MainContent.Add(
                new SlimFormField("Approval type:", ddlType),
                new SlimFormField("User:", txtUsers) { ID = "divUsers" },
                new SlimFormField("Group:", txtGroups) { ID = "divGroup" },
                new RenderJQueryDocReadyDelegator(w => w.Write(@"
$('#ddlType').change(function(){ $('#divUsers').toggle($(this).val() == 'user'); $('#divGroup').toggle($(this).val() == 'group'); }).change();
")),
                new SlimFormField("Description:", txtDescription),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );

            // With an Index the item at that position is replaced when the list being written is the
            // one Index points into, otherwise it is appended.
            void addItem<T>(bool isGroup, IList<T> list, T newItem)
            {
                // Replace in place only when editing and the target list is the one Index was
                // taken from; otherwise the index would address the wrong list.
                if (this.Index != null && isGroup == this.Group)
                {
                    list[this.Index.Value] = newItem;
                }
                else
                {
                    list.Add(newItem);
                }
            }

            // The stage is looked up again from the working pipeline at click time rather than
            // reusing the one read while building controls.
            void Save_Clicked(object s, EventArgs e)
            {
                var currentStage = this.WorkingPipeline.Stages.TryGetStage(this.StageName);

                // Any value other than "user" targets the group list. Example: editing
                // UserApprovals[1] (Group false) and choosing "group" gives true != false, so
                // UserApprovals[1] is removed and addItem then appends to GroupApprovals.
                if (this.Index != null && (ddlType.SelectedValue != "user") != this.Group)
                {
                    if (this.Group)
                        currentStage.Gate.GroupApprovals.RemoveAt(this.Index.Value);
                    else
                        currentStage.Gate.UserApprovals.RemoveAt(this.Index.Value);
                }

                // "Any user" is stored as a group approval on the Everyone group with a required
                // count of 1.
                if (ddlType.SelectedValue == "any")
                {
                    addItem(true, currentStage.Gate.GroupApprovals, new GroupApproval
                    {
                        Name = UserDirectory.EveryoneGroup.Name,
                        Description = AH.CoalesceString(txtDescription.Text, "Build must be approved by " + txtUsers.SelectedPrincipal + " before it is promoted."),
                        Count = 1
                    });
                }
                else if (ddlType.SelectedValue == "group")
                {
                    addItem(true, currentStage.Gate.GroupApprovals, new GroupApproval
                    {
                        Name = txtGroups.SelectedPrincipal,
                        Description = AH.CoalesceString(txtDescription.Text, "Build must be approved by " + txtGroups.SelectedPrincipal + " before it is promoted."),
                        Count = 1
                    });
                }
                else
                {
                    // Every value other than "any" and "group" falls through to a user approval,
                    // which carries no count.
                    addItem(false, currentStage.Gate.UserApprovals, new UserApproval
                    {
                        Name = txtUsers.SelectedPrincipal,
                        Description = AH.CoalesceString(txtDescription.Text, "Build must be approved by " + txtUsers.SelectedPrincipal + " before it is promoted.")
                    });
                }

                // Nothing is persisted until this call; the list edits above only change the
                // working pipeline.
                this.SaveWorkingPipelineAndClose();
            }
        }
    }
}
