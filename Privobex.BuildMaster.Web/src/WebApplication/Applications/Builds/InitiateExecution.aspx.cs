/*
 * Starts a new execution of one build, identified by the application id plus the releaseNumber and
 * buildNumber query strings, optionally in the environment given by environmentId. Init creates
 * the date picker and the variables prompt in code so that they exist before posted values are
 * applied. Load sets the heading from either the promotion or the build row. On submit the page
 * computes a start time and calls Builds_InitiateBuildExecution. It then opens the progress page
 * for an immediate run, or redirects to the promotion details for a scheduled one.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Web.ClientResources;
using VariablesPrompt = Privobex.BuildMaster.Web.WebApplication.Controls.Variables.VariablesPrompt;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    /// <summary>
    /// Business logic for managing build promotions and executions.
    /// </summary>    
    [Tag("executions")]
    public class InitiateExecution : HereticalPopUpPageBase
    {
        /// <summary>
        /// Control to display variables
        /// </summary>
        private VariablesPrompt ctlExecutionVariables;

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq171; }
        }

        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        private string BuildNumber
        {
            get { return this.Request.QueryString["buildNumber"]; }
        }

        /// <summary>
        /// A value of 0 means no environment: Load then reads the build instead of a promotion, and
        /// submit passes null through NullIf(0).
        /// </summary>
        protected override int EnvironmentId
        {
            get { return parseQueryStringId("environmentId", false); }
        }

        protected Privobex.BuildMaster.Web.Controls.DatePicker txtExecuteOn_Date;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ctlH2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ctlSubH2;
        protected PlaceHolder phExecution;
        protected FormFieldGroup ctlExecutionOptions;
        protected RadioButton chkExecuteImmediately;
        protected RadioButton chkExecuteLater;
        protected PlaceHolder phDatePickerWorkaround;
        protected Privobex.Web.Controls.TimePicker tpExecuteOn_Time;
        protected Button btnSubmit;
        protected Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink btnCancel;

        public InitiateExecution()
        {
            this.Init += this.InitiateExecution_Init;
            this.Load += this.InitiateExecution_Load;
        }

        /// <summary>
        /// These controls are built in Init on every request so that they are in the tree when
        /// postback data loads, letting btnSubmit_Click read the date and the variable values.
        /// </summary>
        private void InitiateExecution_Init(object sender, EventArgs e)
        {
            //create controls
            this.txtExecuteOn_Date = new Privobex.BuildMaster.Web.Controls.DatePicker { MaxLength = 10, ID = "txtExecuteOn_Date" };
            // The variables prompt is built from the build record for the same application,
            // release and build keys used in the rest of the page.
            this.ctlExecutionVariables = VariablesPrompt.ForPromotion(new DataModels.BuildModel(DB.Builds_GetBuild(this.ApplicationId, this.ReleaseNumber, this.BuildNumber)), null);

            this.ctlExecutionOptions.EndGroup = false;

            // Wraps the prompt in a "Variables" field group so that it appears with the other
            // execution options.
            this.phExecution.Controls.Add(
                new FormFieldGroup("Variables", "Provide variable values for the Execution.", true,
                    new StandardFormField("", this.ctlExecutionVariables)
                )
            );

            phDatePickerWorkaround.Controls.Add(this.txtExecuteOn_Date);
        }

        private void InitiateExecution_Load(object sender, EventArgs e)
        {
            // Chooses the heading source: with an environment the promotion row supplies the
            // environment name, and without one only the build row is read.
            if (this.EnvironmentId != 0)
            {
                var promotion = StoredProcs.Builds_GetPromotion(this.ApplicationId, this.ReleaseNumber, this.BuildNumber, this.EnvironmentId).ExecuteDataRow();

                // A missing promotion for that environment stops the page with an exception
                // instead of showing an empty heading.
                if (promotion == null)
                    throw new InvalidOperationException("Build not found.");

                ctlH2.InnerText = string.Format(
                    "Re-execute {0} {1} Build {2} in {3}",
                    promotion["Application_Name"],
                    promotion["Release_Name"],
                    promotion["Build_Number"],
                    promotion["Environment_Name"]
                );
            }
            else
            {
                // First throws if the procedure returns no build row.
                var build = StoredProcs
                    .Builds_GetBuild(
                        this.ApplicationId,
                        this.ReleaseNumber,
                        this.BuildNumber
                    )
                    .Execute()
                    .First();

                ctlH2.InnerText = string.Format(
                    "Re-execute {0} {1} Build {2}",
                    build.Application_Name,
                    build.Release_Name,
                    build.Build_Number
                );
            }
        }

        /// <summary>
        /// Validation fails only when "execute later" is chosen and the date text cannot be parsed;
        /// immediate runs are always valid here.
        /// </summary>
        protected void vcstDateSelected_txtExecuteOn_Date_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = true;

            DateTime d;
            if (chkExecuteLater.Checked && DateTime.TryParse(this.txtExecuteOn_Date.Text, out d) == false)
                args.IsValid = false;
        }

        /// <summary>
        /// Returns the current UTC time for an immediate run; for a later run it adds the time
        /// picker's time of day (midnight if none) to the picked date, converts that local value to
        /// UTC, and raises any past moment to now, so a time one hour ago starts immediately. With
        /// no date, or no radio selected, it returns null.
        /// </summary>
        private DateTime? getExecutionStartDate()
        {
            if (this.chkExecuteImmediately.Checked)
                return DateTime.UtcNow;
            else if (this.chkExecuteLater.Checked)
            {
                var executeOn = this.txtExecuteOn_Date.Value;
                if (!executeOn.HasValue)
                    return null;

                executeOn = executeOn.Value.Add(this.tpExecuteOn_Time.TimeFromMidnight ?? TimeSpan.Zero).ToUniversalTime();
                if (executeOn < DateTime.UtcNow)
                    executeOn = DateTime.UtcNow;

                return executeOn;
            }
            else
                return null;
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid)
                return;

            // The YN.No flag differs from the failed-action page, which passes Yes; the variables
            // come from the prompt's XML.
            var initiation = StoredProcs.Builds_InitiateBuildExecution(
                ApplicationId,
                this.ReleaseNumber,
                this.BuildNumber,
                this.EnvironmentId.NullIf(0),
                this.getExecutionStartDate(),
                Data.Domains.YN.No,
                this.ctlExecutionVariables.VariablesXml,
                null
            );
            // Execution_Id and Promotion_Id are read from this same object after the call runs.
            initiation.ExecuteNonQuery();

            // An immediate run closes the pop-up and opens the progress page for the new
            // execution; a scheduled one stays in the pop-up and shows the promotion details.
            if (chkExecuteImmediately.Checked)
                this.CloseWindow(Pages.Executions.ExecutionInProgressPage.BuildUrl(initiation.Execution_Id.Value));
            else
                this.Response.Redirect(PromotionDetailsPage.BuildUrl(initiation.Promotion_Id.Value));
        }

        /// <summary>
        /// Declares InitiateBuilds as the secured task this page performs.
        /// </summary>
        protected override Privobex.BuildMaster.Web.Security.SecuredTask[] TasksPerformed
        {
            get { return new [] { Privobex.BuildMaster.Web.Security.SecuredTask.InitiateBuilds }; }
        }
    }
}
