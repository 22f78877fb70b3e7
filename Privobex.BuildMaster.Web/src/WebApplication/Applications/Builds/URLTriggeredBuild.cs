/*
 * Provides the edit page for a build schedule triggered by an HTTP request. It adds optional
 * basic-auth credentials and an allowed IP list to the fields the base page supplies. Controls are
 * built in CreateChildControls and, for an existing schedule, filled during Init from the stored
 * schedule row. Allowed IPs are stored comma-separated but edited one per line, so loading turns
 * commas into line breaks and GetAllowedIPsCsv reverses that on save. SaveAutomatedBuild passes
 * all values to a single create-or-update stored procedure.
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
using Privobex.BuildMaster.Web.Controls.Typeahead;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleViews;
using System.Web.UI.WebControls;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;
using PasswordTextBox = Privobex.BuildMaster.Web.Controls.PasswordTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("build-schedules")]
    public sealed class URLTriggeredBuild : AutomatedBuildPageBase
    {
        /// <summary>
        /// Filled once in CreateChildControls, and ScheduleFields hands out a new array copy of it
        /// on each access.
        /// </summary>
        private List<FormFieldGroup> formFieldGroups = new List<FormFieldGroup>();
        private ValidatingTextBox txtUserName;
        private PasswordTextBox txtPassword;
        private ValidatingTextBox txtAllowedIPs;

        protected override string ScheduleType
        {
            get { return BuildScheduleTypes.UrlTriggered; }
        }

        protected override string ScheduleTypeDescription
        {
            get { return "A URL triggered build will be executed when an HTTP request is transmitted to an assigned URL."; }
        }

        protected override FormFieldGroup[] ScheduleFields
        {
            get { return this.formFieldGroups.ToArray(); }
        }

        public URLTriggeredBuild()
        {
            this.Init += (s, e) =>
            {
                // A missing ScheduleId means a new schedule, so there is nothing to load.
                if (!this.ScheduleId.HasValue) 
                    return;

                //initialize the existing schedule
                this.EnsureChildControls();

                // EnsureChildControls runs first because the text boxes filled below only exist
                // after CreateChildControls.
                var info = StoredProcs.BuildSchedules_GetBuildSchedule(this.ScheduleId).ExecuteDataRow();
                this.InitializeExisting(info);

                // A DBNull column turns into an empty string through ToString, so an unset list or
                // credential leaves its box empty rather than failing.
                this.txtAllowedIPs.Text = info["Url_AllowedIP_CSV"].ToString().Replace(",", Environment.NewLine);
                this.txtUserName.Text = info["Url_Username_Text"].ToString();
                this.txtPassword.Text = info["Url_Password_Text"].ToString();
            };
        }

        /// <summary>
        /// Credentials are trimmed, so leading or trailing spaces in a password are not kept. The
        /// IP list goes through GetAllowedIPsCsv to become comma-separated.
        /// </summary>
        protected override int? SaveAutomatedBuild()
        {
            return StoredProcs.BuildSchedules_CreateOrUpdateURLTriggered(
                this.ScheduleId,
                this.txtName.Text.Trim(),
                this.ApplicationId,
                this.GetAllowedIPsCsv(),
                Util.NullIf(this.txtUserName.Text.Trim(), string.Empty),
                Util.NullIf(this.txtPassword.Text.Trim(), string.Empty),
                this.ddlReleaseFilter.SelectedValue,
                Util.Int.ParseN(this.ddlReleaseWorkflows.SelectedValue),
                this.chkActive.Checked ? "Y" : "N"
            ).Execute();
        }

        protected override void CreateChildControls()
        {
            this.txtUserName = new ValidatingTextBox { Required = false, Width = 300, AutoCompleteType = AutoCompleteType.Disabled };
            this.txtPassword = new PasswordTextBox { Required = false, Width = 250, AutoCompleteType = AutoCompleteType.Disabled };
            // Multi-line so that each allowed address sits on its own line, matching the split in
            // GetAllowedIPsCsv.
            this.txtAllowedIPs = new ValidatingTextBox { Required = false, TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine, Rows = 5 };

            this.formFieldGroups.Add(
                new FormFieldGroup(
                    "URL Triggered Restriction Settings",
                    @"Builds will be triggered when a special URL is accessed. The URL will be available on the automated build overview page once this schedule has been saved successfully.<br /><br />You may optionally specify HTTP Basic Authentication credentials needed to access this URL. You may also optionally restrict requests to a list of a specified IP addresses separated by newlines. <br /><br />If no restrictions are provided, the URL will be accessible to anyone on the network.",
                    false,
                    new StandardFormField("Username:", this.txtUserName),
                    new StandardFormField("Password:", this.txtPassword),
                    new StandardFormField("Allowed IPs:", this.txtAllowedIPs)
                )
            );


            // Runs after the group is added, so ScheduleFields already includes it during the base
            // call.
            base.CreateChildControls();
        }

        /// <summary>
        /// Converts the one-per-line box into the comma-separated stored form. For example, a box
        /// holding a blank line, then a, a blank line, b and a trailing newline becomes "a,b", and
        /// a box with only whitespace or commas gives null.
        /// </summary>
        private string GetAllowedIPsCsv()
        {
            // Trimming line breaks, spaces, tabs and commas from both ends keeps stray blank lines
            // or trailing commas from producing empty entries at the edges.
            var txt = this.txtAllowedIPs.Text.Trim('\r', '\n', ' ', ',', '\t');

            //return null if empty
            if (String.IsNullOrEmpty(txt))
                return null;

            //csv string
            string[] lines = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Lines split only on Environment.NewLine and are not trimmed one by one, so spaces
            // inside a line stay in its entry. Blank lines between entries are dropped by
            // RemoveEmptyEntries.
            return String.Join(",", lines);
        }
    }
}
