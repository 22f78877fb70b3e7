/*
 * Builds a legacy pop-up that re-executes a build by resuming from its last failed action.
 * CreateChildControls builds the whole page in code: a heading from the promotion or build row, a
 * lookup of an earlier execution for the same environment, an information box and a button.
 * Clicking the button starts an execution at the current UTC time with the resume flag set to Yes,
 * then opens the progress page. When no earlier execution matches, an error box is shown and the
 * button is disabled.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.Promotions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Web.ClientResources;
using System.Web.UI.WebControls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Collections;
using Privobex.Web.Controls;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    /// <summary>
    /// Business logic for managing build promotions and executions.
    /// </summary>    
    [Tag("executions")]
    internal sealed class InitiateExecutionFromFailedAction : LegacyPopUpPageBase
    {
        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        private string BuildNumber
        {
            get { return this.Request.QueryString["buildNumber"]; }
        }

        /// <summary>
        /// 0 means no environment; it selects the build-based heading and is sent to the procedures
        /// as null.
        /// </summary>
        protected override int EnvironmentId
        {
            get { return parseQueryStringId("environmentId", false); }
        }

        /// <summary>
        /// The title is set in the constructor so that it is in place before the base page renders.
        /// </summary>
        public InitiateExecutionFromFailedAction()
        {
            this.Title = "Re-execute Promotion From Last Failed Action";
        }

        /// <summary>
        /// Creates all child controls and validators, and adds them to the MainContent control collection.
        /// </summary>
        protected override void CreateChildControls()
        {
            string headingText;

            // With an environment the heading names it from the promotion row; otherwise only the
            // build row is read.
            if (this.EnvironmentId != 0)
            {
                var promotion = StoredProcs
                    .Builds_GetPromotion(
                        this.ApplicationId, 
                        this.ReleaseNumber, 
                        this.BuildNumber, 
                        this.EnvironmentId
                    )
                    .Execute()
                    .FirstOrDefault();

                // FirstOrDefault returns null when no promotion exists, and this turns that case
                // into an explicit exception.
                if (promotion == null)
                    throw new InvalidOperationException("Build promotion not found.");

                headingText = string.Format(
                    "Re-execute {0} {1} Build {2} in {3}",
                    promotion.Application_Name,
                    promotion.Release_Number,
                    promotion.Build_Number,
                    promotion.Environment_Name
                );
            }
            else
            {
                // First throws if no build row is returned.
                var build = StoredProcs
                    .Builds_GetBuild(
                        this.ApplicationId,
                        this.ReleaseNumber,
                        this.BuildNumber
                    )
                    .Execute()
                    .First();

                headingText = string.Format(
                    "Re-execute {0} {1} Build {2}",
                    build.Application_Name,
                    build.Release_Number,
                    build.Build_Number
                );
            }

            // The environment filter is null when EnvironmentId is 0, and the last argument is 1
            // only when an environment is given. Rows are then matched with a null environment
            // counted as 0, so with no environment only executions that have none qualify.
            var execution = StoredProcs
                .Builds_GetExecutions(
                    this.ApplicationId,
                    this.ReleaseNumber,
                    this.BuildNumber,
                    this.EnvironmentId.NullIf(0),
                    this.EnvironmentId == 0 ? (int?) null : 1
                )
                .Execute()
                .FirstOrDefault(e => (e.Environment_Id ?? 0) == this.EnvironmentId);

            // Explains that results and logs from the earlier execution are copied, and that
            // structural edits to the actions remove the ability to resume.
            var infoBox = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Information,
                Controls =
                {
                    new LiteralControl(
                        "Re-executing a build from the last failed action will copy the action results and logs " +
                        "from the previous execution as if they were run during this execution. " +
                        "Please note that while you may edit individual actions before re-execution, " +
                        "adding, moving, or deleting them will remove the ability to re-execute from the last failed step."
                    )
                }
            };

            var btnRedeploy = new Button
            {
                CssClass = "button",
                Text = "Re-execute Promotion"
            };
            // The handler is attached while the controls are built, which runs on postbacks too,
            // so the recreated button can raise Click.
            btnRedeploy.Click += (s, e) =>
            {
                // Starts immediately (DateTime.UtcNow), with the resume flag set to Yes and no
                // variables XML.
                var initiation = StoredProcs
                    .Builds_InitiateBuildExecution(
                        ApplicationId,
                        ReleaseNumber,
                        BuildNumber,
                        this.EnvironmentId.NullIf(0),
                        DateTime.UtcNow,
                        Data.Domains.YN.Yes,
                        null,
                        null
                     );
                initiation.ExecuteNonQuery();

                // The new execution's id is read after the call to build the progress page
                // address, and the pop-up closes to it.
                this.CloseWindow(Pages.Executions.ExecutionInProgressPage.BuildUrl(initiation.Execution_Id.Value));
            };

            // This error box is shown only when there is no previous execution to resume from; it
            // is placed in the layout above the info box.
            var ctlErrorBox = new InfoBox 
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Visible = false
            };

            // Without a matching earlier execution there is nothing to resume, so the error
            // becomes visible and the button cannot be clicked.
            if (execution == null)
            {
                ctlErrorBox.Controls.Add(new LiteralControl("There is no previous execution to re-execute from the last failed action."));
                ctlErrorBox.Visible = true;
                btnRedeploy.Enabled = false;
            }

            var cancelButtonLink = new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink();

            // The layout order is heading, error box, information box, then the re-execute and
            // close buttons.
            this.MainContent.Add(
                new PageHeading {Description = headingText},
                ctlErrorBox,
                infoBox,
                new ActionButtonContainer(
                    btnRedeploy,
                    cancelButtonLink
                )
            );
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        protected override Privobex.BuildMaster.Web.Security.SecuredTask[] TasksPerformed
        {
            // Declares ReExecuteFromFailedAction as the secured task this page performs.
            get { return new [] { Privobex.BuildMaster.Web.Security.SecuredTask.ReExecuteFromFailedAction }; }
        }
    }
}
