/*
 * Shows a modal form for the details of the pipeline held in WorkingPipeline: description, color,
 * stage-order enforcement, three post-deployment flags and the active flag. Each control is
 * prefilled from WorkingPipeline, and only the Save click copies the values back onto that same
 * object and then calls SaveWorkingPipelineAndClose. If WorkingPipeline is null, the modal closes
 * before any control is built. The pipeline name is shown read-only here and changed through a
 * link to RenamePipelinePage; deletion is a link to DeletePipelinePage.
 */
using System;
using Privobex.BuildMaster.Rafts;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.WebApplication.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    /// <summary>
    /// The page opens as a modal and needs the ManagePipelines task, like the other pipeline editor
    /// pages.
    /// </summary>
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/edit-details")]
    [PageTitle("Edit Pipeline Details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePipelines)]
    internal sealed class EditPipelineDetailsPage : PipelineEditorPage
    {
        /// <summary>
        /// The id goes under the "PipelineId" argument name, the same name the rename and delete
        /// links on this page use for their own URLs.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId)
        {
            return HttpArgumentProvider.BuildUrl<EditPipelineDetailsPage>(
                Arg("PipelineId", pipelineId)
            );
        }

        protected override void CreateChildControls()
        {
            // Every control below reads WorkingPipeline, so the modal closes and nothing is
            // rendered when it is null.
            if (this.WorkingPipeline == null)
            {
                this.CloseModalWindow();
                return;
            }

            var txtDescription = new ValidatingTextBox 
            { 
                TextMode = TextBoxMode.MultiLine, 
                Rows = 5, 
                Text = this.WorkingPipeline.Description 
            };

            var txtColor = new ColorPicker
            {
                Width = 200,
                Color = this.WorkingPipeline.Color
            };

            var chkActive = new SimpleCheckBox
            {
                Text = "This pipeline is active, i.e. allowed to be assigned to releases",
                Checked = this.WorkingPipeline.Active
            };

            var chkEnforceStageSequence = new SimpleCheckBox
            {
                Text = "Enforce pipeline stage order for deployments",
                Checked = this.WorkingPipeline.EnforceStageSequence
            };

            var chkCancelReleases = new SimpleCheckBox 
            { 
                Text = "Cancel earlier (lower-sequenced) releases that are still active and have not yet been deployed.",
                Checked = this.WorkingPipeline.PostDeploymentOptions.CancelReleases
            };
            var chkCreateRelease = new SimpleCheckBox
            {
                Text = "Create a new release by incrementing the final part after a release has been deployed.",
                Checked = this.WorkingPipeline.PostDeploymentOptions.CreateRelease
            };
            var chkDeployRelease = new SimpleCheckBox
            {
                Text = "Mark the release and build as deployed once it reaches the final stage.",
                Checked = this.WorkingPipeline.PostDeploymentOptions.DeployRelease
            };

            // The handler runs on postback, after the controls hold the submitted values, so it
            // reads the user's input rather than the prefilled values.
            var saveButton = new PostBackButtonLink { InnerText = "Save Details" };
            saveButton.Click += (s, e) =>
            {
                // A blank color from the picker is stored as null rather than as an empty string.
                this.WorkingPipeline.Color = !string.IsNullOrEmpty(txtColor.Color) ? txtColor.Color : null;
                // The description is trimmed before it is stored, so "  Nightly  " is saved as
                // "Nightly".
                this.WorkingPipeline.Description = AH.NullIf(txtDescription.Text.Trim(), string.Empty);
                this.WorkingPipeline.EnforceStageSequence = chkEnforceStageSequence.Checked;
                this.WorkingPipeline.PostDeploymentOptions.CancelReleases = chkCancelReleases.Checked;
                this.WorkingPipeline.PostDeploymentOptions.CreateRelease = chkCreateRelease.Checked;
                this.WorkingPipeline.PostDeploymentOptions.DeployRelease = chkDeployRelease.Checked;
                this.WorkingPipeline.Active = chkActive.Checked;

                // The post-deployment options are changed in place on
                // WorkingPipeline.PostDeploymentOptions, so all changes travel with the pipeline
                // in this single save call.
                this.SaveWorkingPipelineAndClose();
            };

            // The delete link is hidden when PipelineId is null, and the name row links to the
            // rename page for the same id.
            base.MainContent.Add(
                new SlimFormField("Name:", this.WorkingPipeline.Name, new A(RenamePipelinePage.BuildUrl(this.PipelineId), "[rename]")),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Color:", txtColor),
                new SlimFormField("Deployment eligibility:", chkEnforceStageSequence),
                new SlimFormField("Post-deployment options:", new Div(chkCancelReleases), new Div(chkCreateRelease), new Div(chkDeployRelease)),
                new SlimFormField("Active:", chkActive),
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(DeletePipelinePage.BuildUrl(PipelineId), "Delete Pipeline") 
                        { 
                            Class = "button solid red extra-margin",
                            Visible = PipelineId != null
                        }
                    ),
                    saveButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
