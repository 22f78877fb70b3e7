/*
 * Provides the modal editor for a URL-triggered build schedule, extending AutomatedBuildPageBase
 * with HTTP Basic credentials and an IP allow-list. CreateChildControls adds these fields to the
 * list that ScheduleFields exposes, then calls the base, then wires the pipeline dropdown to
 * reload the page for the chosen pipeline. For an existing schedule, OnInit forces control
 * creation and fills the controls from the stored record. SaveAutomatedBuild sends everything to a
 * single create-or-update call. The allow-list is edited one address per line but stored as
 * comma-separated text, and the page converts in each direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [ApplicationCanonicalUrl("/builds/url-triggered-build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ApplicationBuildEdit)]
    [Tag("build-schedules")]
    internal sealed partial class UrlTriggeredBuildPage : AutomatedBuildPageBase
    {
        /// <summary>
        /// These three controls are created only in CreateChildControls; OnInit and the save path
        /// read them.
        /// </summary>
        private ValidatingTextBox txtUserName;
        private PasswordTextBox txtPassword;
        private ValidatingTextBox txtAllowedIPs;
        /// <summary>
        /// Filled in CreateChildControls before the base call and returned as an array through
        /// ScheduleFields.
        /// </summary>
        private List<SlimFormField> formFieldGroups = new List<SlimFormField>();

        protected override string ScheduleType => BuildScheduleTypes.UrlTriggered;
        /// <summary>
        /// Warns that this schedule type is deprecated and points to the API documentation.
        /// </summary>
        protected override InfoBox GetInfoBox => InfoBox.Warning(
            "URL-triggered build creation is now deprecated in favor of the Release & Package Deployment API. See the ",
            new SimpleHtml.A("https://docs.example/reference/api/release-and-package", "documentation on docs.example")
            {
                Target = "_blank"
            },
            " for more information and endpoint specification."
        );

        /// <summary>
        /// Returns a new array on each read.
        /// </summary>
        protected override SlimFormField[] ScheduleFields => this.formFieldGroups.ToArray();

        public static string BuildUrl(int applicationId, int? scheduleId = null, int? pipelineId = null)
        {
            return BuildBaseUrl<UrlTriggeredBuildPage>(applicationId, Arg("ScheduleId", scheduleId), Arg("PipelineId", pipelineId));
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // A new schedule has no stored values to load.
            if (this.ScheduleId == null)
                return;

            // The text boxes are null until CreateChildControls runs, so this forces it before
            // they are assigned.
            this.EnsureChildControls();

            var schedule = DB.BuildSchedules_GetBuildSchedule(this.ScheduleId).BuildSchedules_Extended.FirstOrDefault();

            this.InitializeExisting(schedule);

            this.txtAllowedIPs.Text = schedule.Url_AllowedIP_CSV?.Replace(",", Environment.NewLine);
            this.txtUserName.Text = schedule.Url_Username_Text;
            this.txtPassword.Text = schedule.Url_Password_Text;
        }

        protected override int? SaveAutomatedBuild()
        {
            // Blank username or password is trimmed and saved as null, and a pipeline value parsed
            // as 0 is sent as no pipeline.
            return DB.BuildSchedules_CreateOrUpdateURLTriggered(
                BuildSchedule_Id: this.ScheduleId,
                BuildSchedule_Name: this.txtName.Text.Trim(),
                Application_Id: this.ApplicationId,
                Url_AllowedIP_CSV: this.GetAllowedIPsCsv(),
                Url_Username_Text: this.txtUserName.Text.Trim().NullIf(string.Empty),
                Url_Password_Text: this.txtPassword.Text.Trim().NullIf(string.Empty),
                ReleaseReference_Text: this.ddlReleaseFilter.SelectedValue,
                Pipeline_Id: this.ddlReleasePipelines.SelectedValue.ParseInt().NullIf(0),
                ReleaseNumber_Number: this.txtReleaseNumber.Text,
                BuildImporter_Configuration_Xml: this.GetBuildImporterXml(),
                BuildSchedule_Active_Indicator: this.chkActive.Checked
            );
        }

        protected override void CreateChildControls()
        {
            this.txtUserName = new ValidatingTextBox
            {
                Required = false,
                AutoCompleteType = System.Web.UI.WebControls.AutoCompleteType.Disabled
            };

            this.txtPassword = new PasswordTextBox
            {
                Required = false,
                AutoCompleteType = System.Web.UI.WebControls.AutoCompleteType.Disabled
            };

            this.txtAllowedIPs = new ValidatingTextBox
            {
                Required = false,
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                Rows = 5
            };

            this.formFieldGroups.Add(
                new SlimFormField(
                    "Username:",
                    this.txtUserName
                )
                {
                    HelpText = "Optionally specify HTTP Basic Authentication credentials needed to access this URL."
                }
            );

            this.formFieldGroups.Add(
                new SlimFormField(
                    "Password:",
                    this.txtPassword
                )
            );

            this.formFieldGroups.Add(
                new SlimFormField(
                    "IP restrictions:",
                    this.txtAllowedIPs
                )
                {
                    HelpText = "Optionally restrict requests to a list of a specified IP addresses separated by newlines. If no restrictions are provided, the URL will be accessible to anyone on the network."
                }
            );

            base.CreateChildControls();

            // Attached after the base call, which is where ddlReleasePipelines comes from. The
            // redirect reloads the page with the selected id as PipelineId and keeps the same
            // ScheduleId.
            this.ddlReleasePipelines.SelectedIndexChanged += (s, e) =>
            {
                var selectedStage = this.ddlReleasePipelines.SelectedValue.ParseInt();
                var destination = BuildUrl(this.ApplicationId, this.ScheduleId, selectedStage);

                this.Response.Redirect(destination);
            };
        }

        private string GetAllowedIPsCsv()
        {
            // Strips surrounding line breaks, spaces, commas and tabs, so input that is only
            // whitespace is saved as null.
            var ips = this.txtAllowedIPs.Text.Trim(new[] { '\r', '\n', ' ', ',', '\t' });
            if (string.IsNullOrEmpty(ips))
                return null;

            var lines = ips.Split(new[] { Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
            return string.Join(",", lines);
        }
    }
}
