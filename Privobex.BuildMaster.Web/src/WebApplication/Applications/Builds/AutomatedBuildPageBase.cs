/*
 * Base page for a pop-up form that creates or edits an automated build schedule. The constructor
 * hooks Init to set the title and build the child controls early. CreateChildControls lays out
 * shared fields for name, variables, release filter and active flag, and inserts the subclass's
 * ScheduleFields between the name and variables groups. Subclasses supply the schedule type and
 * fields, call InitializeExisting to load a stored row, and implement SaveAutomatedBuild. On save,
 * variables are written against the returned id, and the window closes unless an error was
 * written.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.ClientResources;
using static Privobex.BuildMaster.Util;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.BuildMaster.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("build-schedules")]
    public abstract class AutomatedBuildPageBase : LegacyPopUpPageBase
    {
        protected abstract string ScheduleType { get; }
        protected abstract string ScheduleTypeDescription { get; }
        /// <summary>
        /// Read once in CreateChildControls and added to MainContent in array order.
        /// </summary>
        protected abstract FormFieldGroup[] ScheduleFields { get; }

        protected InfoBox ctlError;
        protected ValidatingTextBox txtName;
        protected CheckBox chkActive;
        protected ScheduledBuildVariableOverview ctlVariables;
        protected DropDownList ddlReleaseFilter;
        protected DropDownList ddlReleaseWorkflows;

        protected Button btnSave;

        /// <summary>
        /// Read from the scheduleId query string value each time it is accessed; IsEditing treats a
        /// null result as creating a new schedule.
        /// </summary>
        protected int? ScheduleId
        {
            get { return Int.ParseN(Request.QueryString["scheduleId"]); }
        }

        protected bool IsEditing
        {
            get { return this.ScheduleId != null; }
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq171;
            }
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.Build_EditSchedules };
            }
        }

        public AutomatedBuildPageBase() : base()
        {
            this.Init += (s, e) =>
                {
                    // For example, when editing a schedule of type "Daily" in application "Web",
                    // this gives "Edit Daily Web Automated Build".
                    this.Title = string.Format("{0} {1} {2} Automated Build", this.IsEditing ? "Edit" : "Create New ", this.ScheduleType, ApplicationContext.ApplicationName);
                    // Building the controls during Init means the save button and its Click
                    // handler exist before postback data is processed, so the click event can be
                    // raised.
                    this.EnsureChildControls(); //trigger DCE
                };
        }

        /// <summary>
        /// Assigns to the child controls, so it only works after CreateChildControls has run, which
        /// Init guarantees.
        /// </summary>
        protected void InitializeExisting(DataRow schedule)
        {
            if (schedule == null) throw new ArgumentNullException("schedule");

            this.txtName.Text = (string)schedule["Schedule_Name"];
            // Only the exact value "Y" counts as active; any other value leaves the box unchecked.
            this.chkActive.Checked = schedule["Active_Indicator"].Equals("Y");

            this.ddlReleaseFilter.SelectedValue = (string)schedule["ReleaseFilter_ReleaseType_Code"];
            // The workflow id is turned into a string so it matches the list item values added
            // from Workflow_Id in CreateChildControls.
            this.ddlReleaseWorkflows.SelectedValue = schedule["Releasefilter_Workflow_Id"].ToString();
        }

        /// <summary>
        /// Each call appends another message, so several errors in one request all appear together.
        /// The box is recreated hidden on each request with view state off, so messages do not
        /// carry over to the next request.
        /// </summary>
        protected void WriteError(string messageFormat, params object[] formatArgs)
        {
            this.ctlError.Controls.AddLiteral(messageFormat, formatArgs);
            this.ctlError.Visible = true;
        }

        protected override void CreateChildControls()
        {
            this.ctlError = new InfoBox()
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Visible = false,
                EnableViewState = false
            };
            this.txtName = new ValidatingTextBox()
            {
                Width = 300,
                MaxLength = 100,
                Required = true
            };
            this.ddlReleaseFilter = new DropDownList()
            {
                Items =
                {
                    new ListItem("All Active Releases", "A"),
                    new ListItem("Newest Active Release", "N"),
                    new ListItem("Oldest Active Release", "O")
                }
            };
            this.ddlReleaseWorkflows = new DropDownList()
            {
                Items =
                {
                    new ListItem("(any workflow)", "")
                }
            };
            // The workflows for this application are loaded on every request, after the "(any
            // workflow)" entry whose empty value stands for no workflow filter.
            foreach (var workflow in StoredProcs.Workflows_GetWorkflows(this.ApplicationId, YN.No, null).Execute())
            {
                this.ddlReleaseWorkflows.Items.Add(new ListItem() { Text = workflow.Workflow_Name, Value = workflow.Workflow_Id.ToString() });
            }
            this.chkActive = new CheckBox()
            {
                Checked = true,
                Text = "Active"
            };
            // ScheduleId is null while creating; the save handler replaces it with the new id
            // before writing variables.
            this.ctlVariables = new ScheduledBuildVariableOverview()
            {
                ScheduleId = this.ScheduleId,
                ApplicationId = this.ApplicationId
            };

            this.MainContent.Add(
                new PageHeading() { Description = this.ScheduleTypeDescription },
                this.ctlError,
                new FormFieldGroup(
                    "Name",
                    "The friendly name for this automated build.",
                    false,
                    new StandardFormField(
                        "Name:",
                        this.txtName
                    )
                )
            );
            this.btnSave = new Button() { Text = "Save Automatic Build", CssClass = "button" };
            this.btnSave.Click += (s, e) =>
            {
                // Nothing is saved while any validator fails, for example when the required name
                // is empty.
                if (!this.Page.IsValid)
                    return;

                // Variables are only written once the schedule has an id, so a new schedule gets
                // its variables after SaveAutomatedBuild has created it and returned that id.
                int? scheduleId = this.SaveAutomatedBuild();
                if (scheduleId != null)
                {
                    this.ctlVariables.ScheduleId = scheduleId;
                    this.ctlVariables.UpdateVariables();
                }

                // The window stays open whenever WriteError was called during this request, so the
                // user can read the error.
                if (!this.ctlError.Visible)
                    this.CloseWindow(false);
            };
            // Subclass fields go after the Name group and before the Variables group.
            foreach (var field in this.ScheduleFields)
                this.MainContent.Add(field);
            this.MainContent.Add(
                new FormFieldGroup(
                    "Variables",
                    "Provide build variables for the application.",
                    false,
                    new StandardFormField(
                        "",
                        this.ctlVariables
                    )
                ),
                new FormFieldGroup(
                    "Release Filter",
                    "When multiple releases are active, only the specified release/workflow will be executed.",
                    false,
                    new StandardFormField(
                        "Create Builds For:",
                        this.ddlReleaseFilter
                    ),
                    new StandardFormField(
                        "Utilizing Workflow:",
                        this.ddlReleaseWorkflows
                    )
                ),
                new FormFieldGroup(
                    "Active",
                    "Active automated builds will execute as scheduled, inactive automated builds will not execute.",
                    true,
                    new StandardFormField(
                        "",
                        this.chkActive
                    )
                ),
                new ActionButtonContainer(
                    this.btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Returns the saved schedule's id, or null when no variables should be written.
        /// </summary>
        protected abstract int? SaveAutomatedBuild();
    }
}
