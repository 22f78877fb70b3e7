/*
 * Creates or edits a single pipeline stage, chosen by looking up StageName with TryGetStage; no
 * match means a new stage. The form is prefilled from the stage. A position list offers each
 * existing stage index, plus a preselected "Final stage" entry when creating. On save, a new stage
 * is built and appended, or the existing one is updated in place, and then moved with
 * ResequenceStage if the chosen position requires it. SaveWorkingPipelineAndClose ends the flow,
 * and the delete link goes to DeleteStagePage.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/edit-stage")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePipelines)]
    internal sealed class EditStagePage : PipelineEditorPage
    {
        public static string BuildUrl(RaftItemId pipelineId, string stageName = null)
        {
            return HttpArgumentProvider.BuildUrl<EditStagePage>(
                Arg("PipelineId", pipelineId),
                Arg("StageName", stageName)
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public string StageName { get; set; }

        protected override void CreateChildControls()
        {
            if (this.WorkingPipeline == null)
            {
                this.CloseModalWindow(true);
                return;
            }

            var stage = this.WorkingPipeline.Stages.TryGetStage(this.StageName);
            // index is null when creating; it preselects the current position in ddlSequence and
            // chooses the create or update branch on save.
            int? index = stage != null ? this.WorkingPipeline.Stages.IndexOf(stage) : (int?)null;
            this.Title = (stage == null ? "Create" : "Edit") + " Pipeline Stage";

            var txtName = new SimpleInput
            {
                Value = stage?.Name,
                Required = true
            };
            var txtDescription = new ValidatingTextBox 
            {
                Text = stage?.Description,
                TextMode = TextBoxMode.MultiLine, 
                Rows = 5 
            };
            var chkAutoPromote = new SimpleCheckBox 
            { 
                Checked = stage?.AutoPromote ?? false,
                Text = "Automatically schedule deployment to the next stage when a build enters this stage"
            };

            // With no stage, or a stage whose value is null, neither item is flagged as selected,
            // because a null compared with true or false is false.
            var ddlAllowMultipleActiveBuilds = new SelectList(
                new SelectListItem(
                    "No (reject earlier builds when a new build enters this stage)",
                    "false",
                    stage?.AllowMultipleActiveBuilds == false
                ),
                new SelectListItem(
                    "Yes",
                    "true",
                    stage?.AllowMultipleActiveBuilds == true
                )
            );

            var ddlTargetExecutionMode = new SelectList(
                new SelectListItem(
                    "Parallel - execute all targets at the same time",
                    TargetExecutionMode.Parallel.ToString(),
                    stage?.TargetExecutionMode == TargetExecutionMode.Parallel
                ),
                new SelectListItem(
                    "Sequential - execute targets in order",
                    TargetExecutionMode.Sequential.ToString(),
                    stage?.TargetExecutionMode == TargetExecutionMode.Sequential
                )
            );

            // Each item shows its zero-based index and name, for example "0 - Build" with value
            // "0", and only the edited stage's own slot is preselected.
            var ddlSequence = new SelectList(
                this.WorkingPipeline.Stages.Select(
                    (s, i) => new SelectListItem(
                        i.ToString() + " - " + s.Name, 
                        i.ToString(), 
                        i == index)
                )
            );
            // Only a new stage gets the "Final stage" entry; its empty value parses to no number,
            // so the position falls back to the end.
            if (stage == null)
                ddlSequence.Items.Add(new SelectListItem("Final stage", "", true));

            var saveButton = new PostBackButtonLink("Save Stage", () =>
            {

                TargetExecutionMode mode;
                // The TryParse result is ignored, so an unparsable value leaves mode at the enum's
                // default value.
                Enum.TryParse<TargetExecutionMode>(ddlTargetExecutionMode.SelectedValue, out mode);

                int newPosition;
                if (!index.HasValue)
                {
                    // A new stage takes its value from the multiple-active-builds list, as when
                    // editing.
                    stage = new PipelineStage
                    {
                        Name = txtName.Value,
                        Description = txtDescription.Text,
                        AutoPromote = chkAutoPromote.Checked,
                        AllowMultipleActiveBuilds = bool.TryParse(ddlAllowMultipleActiveBuilds.SelectedValue, out bool t) ? t : (bool?)null,
                        TargetExecutionMode = mode

                    };

                    // The stage is appended before the position is worked out, so Count already
                    // includes it and equals the append position.
                    this.WorkingPipeline.Stages.Add(stage);
                    newPosition = AH.ParseInt(ddlSequence.SelectedValue) ?? this.WorkingPipeline.Stages.Count;
                    // For example, with 3 stages the new one makes Count 4: choosing "1" moves it
                    // to position 1, while "Final stage" gives 4, which is not less than 4, so it
                    // stays last.
                    if (newPosition < this.WorkingPipeline.Stages.Count)
                        this.WorkingPipeline.ResequenceStage(stage, newPosition);
                }
                else
                {
                    stage.Name = txtName.Value;
                    stage.Description = txtDescription.Text;
                    stage.AutoPromote = chkAutoPromote.Checked;
                    stage.AllowMultipleActiveBuilds = bool.TryParse(ddlAllowMultipleActiveBuilds.SelectedValue, out bool t) ? t : (bool?)null;
                    stage.TargetExecutionMode = mode;

                    // If an edited stage at index 2 is given "0", it is resequenced to position 0;
                    // picking its own index leaves the order unchanged.
                    newPosition = AH.ParseInt(ddlSequence.SelectedValue) ?? this.WorkingPipeline.Stages.Count;
                    if (newPosition != index.Value)
                        this.WorkingPipeline.ResequenceStage(stage, newPosition);
                }

                this.SaveWorkingPipelineAndClose();
            });

            // The position field is hidden when the pipeline has no stages, and the delete link is
            // hidden for a new stage, with "#" as its placeholder target.
            base.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Pipeline position:", ddlSequence) { HelpText = "Changing this value will move the pipeline stage to a new position in the pipeline.", Visible = this.WorkingPipeline.Stages.Count > 0 },
                new SlimFormField("Auto-deploy:", chkAutoPromote),
                new SlimFormField("Multiple active builds:", ddlAllowMultipleActiveBuilds),
                new SlimFormField("Execution mode:", ddlTargetExecutionMode),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(stage != null ? DeleteStagePage.BuildUrl(this.PipelineId, this.StageName) : "#", "Delete Stage")
                        {
                            Class = "button solid red extra-margin",
                            Visible = stage != null
                        }
                    ),
                    saveButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
