/*
 * Provides the edit page for a build schedule that fires when source control changes. It adds a
 * source path and a quiet period to the fields the base page supplies. The provider comes from the
 * providerId query string value and is used both by the path browser and when saving. On Init, an
 * existing schedule identified by ScheduleId is loaded into the controls once they exist, while a
 * new schedule skips loading. SaveAutomatedBuild sends every value to a single create-or-update
 * stored procedure and returns its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Controls.SourceControl;
using Privobex.BuildMaster.Web.Controls.Typeahead;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleViews;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("build-schedules")]
    public sealed class SCMTriggeredBuild : AutomatedBuildPageBase
    {
        /// <summary>
        /// Filled in CreateChildControls, which ASP.NET runs once per request through
        /// EnsureChildControls, so the group is not added twice.
        /// </summary>
        private List<FormFieldGroup> formFieldGroups = new List<FormFieldGroup>();
        private ScmBrowserTextBox txtSourcePath;
        private ValidatingTextBox txtScmQuietPeriod;

        /// <summary>
        /// Parsed again from the query string on every read rather than cached.
        /// </summary>
        private int SourceControlProviderId
        {
            get { return this.parseQueryStringId("providerId", true); }
        }

        protected override string ScheduleType
        {
            get { return BuildScheduleTypes.ScmTriggered; }
        }

        protected override string ScheduleTypeDescription
        {
            get { return "An SCM triggered build is a build that will execute automatically when the selected source control provider indicates that a certain path in source control has changed."; }
        }

        protected override FormFieldGroup[] ScheduleFields
        {
            get { return this.formFieldGroups.ToArray(); }
        }

        public SCMTriggeredBuild()
        {
            this.Init += (s, e) =>
            {
                // Without a ScheduleId the page is creating a new schedule, so nothing is loaded
                // and the controls keep their defaults.
                if (!this.ScheduleId.HasValue) 
                    return;

                //initialize the existing schedule
                this.EnsureChildControls();

                // The EnsureChildControls call above must come first because the text boxes
                // assigned below are only created in CreateChildControls, and during Init they
                // would otherwise still be null.
                var info = StoredProcs.BuildSchedules_GetBuildSchedule(this.ScheduleId).ExecuteDataRow();
                this.InitializeExisting(info);

                this.txtSourcePath.Text = (string)info["SourceControl_Path_Name"];
                // The column is unboxed as a short, so it must hold exactly that type for the cast
                // to succeed.
                this.txtScmQuietPeriod.Text = Util.NullIf((short)info["SourceControl_QuietPeriod_Minutes"], (short)0).ToString();
            };
        }

        protected override int? SaveAutomatedBuild()
        {
            // Name and path are trimmed before saving, the active checkbox is sent as Y or N, and
            // the procedure's result becomes this method's return value.
            return StoredProcs.BuildSchedules_CreateOrUpdateSCMTriggered(
                this.ScheduleId,
                this.txtName.Text.Trim(),
                this.ApplicationId,
                this.txtSourcePath.Text.Trim(),
                this.SourceControlProviderId,
                Util.Int.ParseZ(this.txtScmQuietPeriod.Text),
                this.ddlReleaseFilter.SelectedValue,
                Util.Int.ParseN(this.ddlReleaseWorkflows.SelectedValue),
                this.chkActive.Checked ? "Y" : "N" 
            ).Execute();
        }

        protected override void CreateChildControls()
        {
            var prov = StoredProcs.Providers_GetProvider(this.SourceControlProviderId).Execute();

            this.txtSourcePath = new ScmBrowserTextBox
            {
                SourceControlProviderId = this.SourceControlProviderId
            };

            // The Integer validation type limits the quiet period to whole numbers.
            this.txtScmQuietPeriod = new ValidatingTextBox { DefaultText = "none", Type = System.Web.UI.WebControls.ValidationDataType.Integer, Width = 75 };

            this.formFieldGroups.Add(
                new FormFieldGroup(
                    "Source Control Settings",
                    @"Select the path in source control that you'd like to monitor for changes.
                <br /><br />
                The Quiet Period is a length of time that the source code repository must be without any commits before a build is triggered.
                Depending on the source control provider used, values less than five (5) minutes could cause the Quiet Period to end before
                new changes are detected, and thus are not recommended.",
                    false,
                    new StandardFormField("Source Path to Monitor:", this.txtSourcePath),
                    new StandardFormField("Quiet Period (in minutes):", this.txtScmQuietPeriod)
                )
            );

            // Called after the group is added, so ScheduleFields already returns it while the base
            // builds its controls.
            base.CreateChildControls();
        }
    }
}
