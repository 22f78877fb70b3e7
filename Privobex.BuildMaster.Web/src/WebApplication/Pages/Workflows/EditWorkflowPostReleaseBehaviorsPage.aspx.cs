/*
 * Loads one workflow and its steps, shows three checkboxes for its post-release behaviors, and
 * saves them back through a single workflow update. The checkboxes start from the stored
 * indicators. The save handler is a closure over those checkboxes and over the loaded workflow
 * row, which supplies the name and color written back with the new flags. An unknown workflow id
 * stops the page with an ArgumentException before any control is built. After saving, the modal
 * closes.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    /// <summary>
    /// Sets what happens after a build is promoted to the workflow's last step.
    /// </summary>
    [CanonicalUrl("/workflows/edit-post-release-behaviors")]
    [SecuredTaskRequired(SecuredTask.WorkflowsConfigure)]
    [Tag("workflows")]
    [ModalPage(Width = 700, Height = 400)]
    internal sealed class EditWorkflowPostReleaseBehaviorsPage : WorkflowsPageBase
    {
        /// <summary>
        /// Only the workflow id goes into the URL; the title, the note wording and the checkbox
        /// states are all read from the database each time the page builds its controls.
        /// </summary>
        public static string BuildUrl(int workflowId)
        {
            return BuildBaseUrl<EditWorkflowPostReleaseBehaviorsPage>(Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            var result = StoredProcs
                    .Workflows_GetWorkflow(this.WorkflowId)
                    .Execute();

            // FirstOrDefault yields null for an id that matches no workflow, and that is turned
            // into an ArgumentException here so later lines never dereference a missing row.
            var workflow = result.Workflows_Extended.FirstOrDefault();
            if (workflow == null)
                throw new ArgumentException("Invalid workflow ID.");
            // The last step's environment names the final stage in the title and note; with no
            // steps the wording falls back to "Release" or "final".
            var environment = result.WorkflowSteps_Extended.LastOrDefault();
            // This stays null when the workflow has no steps. For example, steps ending in an
            // environment named Production give the title "Edit X Workflow Post-Production
            // Behaviors".
            string intermediate = null;
            if (environment != null)
            {
                intermediate = environment.Environment_Name;
            }
            this.Title = string.Format("Edit {0} Workflow Post-{1} Behaviors", workflow.Workflow_Name, intermediate ?? "Release");

            // Each checkbox is checked only when its indicator is exactly "Y"; any other value,
            // null included, leaves it unchecked and is saved as No unless the user ticks it.
            var autoPromote = new CheckBox
            {
                Checked = workflow.AutoIncrementRelease_Indicator == "Y",
                Text = "Create a new release with the minor or revision release number component incremented by 1"
            };
            var autoDeploy = new CheckBox
            {
                Checked = workflow.AutoDeployRelease_Indicator == "Y",
                Text = "Mark release as \"deployed\", preventing the creation of new builds for the release"
            };
            var autoCancel = new CheckBox
            {
                Checked = workflow.AutoCancelReleases_Indicator == "Y",
                Text = "Cancel all active releases with a lower sequence sequence number"
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Behaviors",
            };
            // The handler reads each checkbox's Checked state when the button is clicked and maps
            // it to YN.Yes or YN.No. The name and color passed alongside come from the row loaded
            // when the controls were built.
            btnSave.Click += (s, e) =>
            {
                // Only the three behavior flags change here; the name and color are written back
                // from the loaded row, and the nulls fill the other parameters.
                StoredProcs
                    .Workflows_CreateOrUpdateWorkflow(
                        this.WorkflowId,
                        null,
                        workflow.Workflow_Name,
                        null,
                        autoPromote.Checked ? YN.Yes : YN.No,
                        autoDeploy.Checked ? YN.Yes : YN.No,
                        null,
                        autoCancel.Checked ? YN.Yes : YN.No,
                        workflow.Color_Code,
                        null,
                        null
                    )
                    .Execute();

                // The modal is closed only after the update call has executed.
                this.CloseModalWindow(true);
            };

            // Rows are listed as cancel, deploy, then promote, which is a different order from how
            // the checkboxes are declared.
            this.MainContent.Add(
                new InfoBox(
                        InfoBox.InfoBoxTypes.Note,
                        new P(string.Format("The following selected post-{0} behaviors will occur immediately after a build is successfully promoted to the {1} environment.", intermediate ?? "release", intermediate ?? "final")
                        )
                ),
                new StyledTable(
                    new StyledTableHeaderRow("Options"),
                    new StyledTableRow(autoCancel),
                    new StyledTableRow(autoDeploy),
                    new StyledTableRow(autoPromote)
                ),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
