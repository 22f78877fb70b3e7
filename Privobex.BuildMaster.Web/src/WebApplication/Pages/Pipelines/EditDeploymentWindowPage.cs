/*
 * Modal editor that adds or replaces one deployment window in a named stage gate of the page's
 * working pipeline. Without Index a new window is appended. With Index the window at that position
 * prefills the time pickers and day tags and is overwritten on save. Saving stores the start and
 * end as time-of-day text plus the chosen day names, and SaveWorkingPipelineAndClose then persists
 * the pipeline and closes the modal.
 */
using System;
using System.Globalization;
using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/deployment-window")]
    [PageTitle("Create Deployment Window")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditPipelines)]
    internal sealed class EditDeploymentWindowPage : PipelineEditorPage
    {
        /// <summary>
        /// Pass index null to create a window; a value edits the window at that position in the
        /// stage's DeploymentWindows list.
        /// </summary>
        public static string BuildUrl(Privobex.BuildMaster.Rafts.RaftItemId pipelineId, string stageName, int? index = null)
        {
            return HttpArgumentProvider.BuildUrl<EditDeploymentWindowPage>(
                Arg(nameof(PipelineId), pipelineId),
                Arg(nameof(StageName), stageName),
                Arg(nameof(Index), index));
        }

        [QueryStringArgument]
        public string StageName { get; set; }
        /// <summary>
        /// Optional, so a URL without it means create rather than edit.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Index { get; set; }

        protected override void CreateChildControls()
        {
            // A missing working pipeline or an unknown stage name closes the modal instead of
            // failing.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.StageName);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }

            // Index is used as given; a value outside the stage's window list throws here.
            var window = this.Index != null ? stage.Gate.DeploymentWindows[this.Index.Value] : null;
            // A stored start is converted to local time and reduced to its time of day; with no
            // window or no start the picker shows midnight.
            var ctlStartTime = new TimePicker
            {
                TimeFromMidnight = window?.Start?.ToLocalTime().TimeOfDay ?? TimeSpan.Zero
            };
            var ctlEndTime = new TimePicker
            {
                TimeFromMidnight = window?.End?.ToLocalTime().TimeOfDay ?? TimeSpan.Zero
            };
            // Offers the current culture's day names; an empty selection displays as "any".
            var ctlDayOfWeek = new TagTextBox(CultureInfo.CurrentCulture.DateTimeFormat.DayNames, window?.Days ?? new string[0])
            {
                DefaultText = "any"
            };
            var ctlError = new InfoBox
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };
            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save"
            };
            // Reads the pickers only on postback, so the values are those the user submitted.
            btnSave.Click += (s, e) =>
            {
                var startTime = ctlStartTime.TimeFromMidnight;
                var endTime = ctlEndTime.TimeFromMidnight;

                // The pickers are not marked required, so an empty time aborts the save with an
                // exception rather than storing a window.
                if (startTime == null || endTime == null)
                    throw new InvalidOperationException("Start and end times must be set.");

                // No selected days is stored as null rather than an empty array. Each time is
                // written as TimeSpan text, so 9:30 becomes "09:30:00".
                var newWindow = new DeploymentWindow
                {
                    Days = ctlDayOfWeek.SelectedTags.Count > 0 ? ctlDayOfWeek.SelectedTags.ToArray() : null,
                    StartTime = startTime.ToString(),
                    EndTime = endTime.ToString()
                };

                // Replace in place when editing so the window keeps its position; otherwise
                // append.
                if (this.Index != null)
                    stage.Gate.DeploymentWindows[this.Index.Value] = newWindow;
                else
                    stage.Gate.DeploymentWindows.Add(newWindow);

                // Reached only when no exception was thrown above, so a failed save leaves the
                // modal open.
                this.SaveWorkingPipelineAndClose();
            };

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Start time:", ctlStartTime),
                new SlimFormField("End time:", ctlEndTime),
                new SlimFormField("Week days:", ctlDayOfWeek),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
