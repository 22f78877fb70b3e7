/*
 * A modal page for creating or editing one SCM-triggered build schedule, built on the shared
 * automated build page base. It adds a source path browser and a quiet period box to the base
 * form's fields. On init, when a schedule id is given, it loads that schedule's values into those
 * boxes. It saves through a create-or-update call that returns the schedule id. The provider id is
 * read from the query string and goes to both the path browser and the save call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Data;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Documentation;
using System.Web.Services;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/builds/scm-triggered-build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.BuildExecution_ManageReleaseBuilds)]
    [Tag("build-schedules")]
    internal sealed class ScmTriggeredBuildPage : AutomatedBuildPageBase
    {
        private List<SlimFormField> formFieldGroups = new List<SlimFormField>();

        private ScmBrowserTextBox txtSourcePath;
        private ValidatingTextBox txtScmQuietPeriod;

        /// <summary>
        /// The provider id is required, while the schedule and pipeline ids are optional; leaving
        /// out the schedule id opens the form for a new trigger.
        /// </summary>
        public static string BuildUrl(int applicationId, int sourceControlProviderId, int? scheduleId = null, int? pipelineId = null)
        {
            return BuildBaseUrl<ScmTriggeredBuildPage>(
                applicationId,
                Arg("SourceControlProviderId", sourceControlProviderId),
                Arg("ScheduleId", scheduleId),
                Arg("PipelineId", pipelineId));
        }

        /// <summary>
        /// Bound from the SourceControlProviderId argument that BuildUrl writes.
        /// </summary>
        [QueryStringArgument]
        public int SourceControlProviderId { get; set; }

        protected override string ScheduleType
        {
            get { return BuildScheduleTypes.ScmTriggered; }
        }

        protected override InfoBox GetInfoBox
        {
            get { return InfoBox.Info("An SCM trigger will create a build and promote it to the first pipeline stage automatically when the selected source control provider detects a commit."); }
        }

        /// <summary>
        /// Returns a new array each time, built from the fields that CreateChildControls added.
        /// </summary>
        protected override SlimFormField[] ScheduleFields
        {
            get { return this.formFieldGroups.ToArray(); }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // New triggers have no schedule to load; the form starts empty.
            if (this.ScheduleId == null)
                return;

            // The text boxes are created in CreateChildControls, so they must exist before the
            // saved values are copied into them.
            this.EnsureChildControls();
            // This assumes the schedule id still exists; a deleted schedule makes the lookups
            // below throw on null.
            var schedule = DB.BuildSchedules_GetBuildSchedule(this.ScheduleId).BuildSchedules_Extended.FirstOrDefault();
            // The shared fields go to the base's InitializeExisting, and only the two SCM boxes
            // are filled here.
            this.InitializeExisting(schedule);
            this.txtSourcePath.Text = schedule.SourceControl_Path_Name;
            // A stored zero becomes an empty box so the "none" default text shows.
            this.txtScmQuietPeriod.Text = AH.NullIf(schedule.SourceControl_QuietPeriod_Minutes, 0).ToString();
        }

        protected override int? SaveAutomatedBuild()
        {
            // The name and path are trimmed. A quiet period that does not parse, including the
            // empty default, is saved as zero. A pipeline value that parses to zero is passed as
            // null. The Active checkbox maps to a Yes or No indicator.
            return DB.BuildSchedules_CreateOrUpdateSCMTriggered(
                ScheduleId,
                this.txtName.Text.Trim(),
                this.ApplicationId,
                this.txtSourcePath.Text.Trim(),
                this.SourceControlProviderId,
                AH.ParseInt(this.txtScmQuietPeriod.Text) ?? 0,
                this.ddlReleaseFilter.SelectedValue,
                AH.NullIf(AH.ParseInt(this.ddlReleasePipelines.SelectedValue), 0),
                this.txtReleaseNumber.Text,
                this.chkActive.Checked ? YNIndicator.Yes : YNIndicator.No);
        }

        protected override void CreateChildControls()
        {
            var scmProvider = DB.Providers_GetProvider(SourceControlProviderId);
            // The path browser is tied to the provider from the query string, so paths are browsed
            // on that provider.
            this.txtSourcePath = new ScmBrowserTextBox { SourceControlProviderId = this.SourceControlProviderId };
            // The box accepts integers only, and while it is empty it shows "none" as its default
            // text.
            this.txtScmQuietPeriod = new ValidatingTextBox
            {
                DefaultText = "none",
                Type = ValidationDataType.Integer,
                Width = 75
            };

            this.formFieldGroups.Add(new SlimFormField("Source path to monitor:", this.txtSourcePath));
            this.formFieldGroups.Add(new SlimFormField("Quiet period (in minutes):", this.txtScmQuietPeriod)
            {
                HelpText = "The Quiet Period is a length of time that the source code repository must be without any commits before a build is triggered.\n                    Depending on the source control provider used, values less than five (5) minutes could cause the Quiet Period to end before\n                    new changes are detected, and thus are not recommended."
            });

            // The SCM fields are added to the list before the base builds the form, so they are
            // included in ScheduleFields.
            base.CreateChildControls();
        }
    }
}
