/*
 * A pop-up page that adds a step to a workflow for an environment the workflow does not use yet.
 * Each load reads the workflow and its steps; the first load fills the environment list with every
 * environment that no step already uses, or hides the form and shows a notice when none remain.
 * Adding calls Workflows_CreateOrUpdateWorkflowStep with the chosen environment and returns to the
 * manage-steps page, as does cancelling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Workflows
{
    [Tag("workflows")]
    public class AddWorkflowStep : HereticalPopUpPageBase
    {
        /// <summary>
        /// Loaded only when ApplicationId is first read; First() throws if the workflow id matches
        /// no row.
        /// </summary>
        private Lazy<Workflows_Extended> getWorkflow;

        /// <summary>
        /// Set in the Load handler on every request, because the click handlers, which run after
        /// Load, build their redirect and procedure call from it.
        /// </summary>
        private int workflowId;
        private string workflowName;

        protected InfoBox ctlNoEligibleEnvironments;
        protected FormFieldGroup ctlEnvironment;
        protected DropDownList ddlEnvironments;
        protected StyledRequiredFieldValidator vreq_ddlEnvironments;
        protected Button btnAddStep;
        protected Button btnCancel;

        public AddWorkflowStep()
        {
            getWorkflow = new Lazy<Workflows_Extended>(() => StoredProcs.Workflows_GetWorkflow(parseQueryStringId("workflowId", true)).Execute().Workflows_Extended.First());
            this.Load += new EventHandler(AddWorkflowStep_Load);
            ((System.Web.UI.Page)this).Title = string.Format("Add {0} Workflow Step", ApplicationContext.ApplicationName);
        }

        public override int ApplicationId
        {
            get
            {
                return this.getWorkflow.Value.Application_Id;
            }
        }

        private void AddWorkflowStep_Load(object sender, EventArgs e)
        {
            workflowId = parseQueryStringId("workflowId", true);

            // The two names label the returned tables, which are then looked up by name below.
            var workflowData = StoredProcs.Workflows_GetWorkflow(workflowId).ExecuteDataSet(new string[] { "Workflows_Extended", "WorkflowSteps_Extended" });
            // If no workflow row comes back, the name stays null.
            if (workflowData.Tables["Workflows_Extended"].Rows.Count > 0)
                workflowName = (string)workflowData.Tables["Workflows_Extended"].Rows[0]["Workflow_Name"];

            if (!IsPostBack)
            {
                // Environment ids that already have a step in this workflow; these are left out of
                // the list.
                var usedEnvironmentIds = new List<int>();
                foreach (DataRow step in workflowData.Tables["WorkflowSteps_Extended"].Rows)
                {
                    usedEnvironmentIds.Add((int)step["Environment_Id"]);
                }

                foreach (DataRow environment in StoredProcs.Environments_GetEnvironments(null).ExecuteDataTable().Rows)
                {
                    if (!usedEnvironmentIds.Contains((int)environment["Environment_Id"]))
                    {
                        ddlEnvironments.Items.Add(new ListItem((string)environment["Environment_Name"], environment["Environment_Id"].ToString()));
                    }
                }

                // With two or more choices a blank first entry forces an explicit pick, which the
                // required validator on the list enforces; with exactly one, it is selected by
                // default.
                if (ddlEnvironments.Items.Count > 1)
                {
                    
                    this.ddlEnvironments.Items.Insert(0, string.Empty);
                }

                // No environment is left, so the form and Add button are hidden and only the
                // notice is shown.
                if (ddlEnvironments.Items.Count == 0)
                {
                    this.ctlNoEligibleEnvironments.Visible = true;
                    this.ctlEnvironment.Visible = false;
                    this.btnAddStep.Visible = false;
                }
            }
        }

        protected void btnAddStep_Click(object sender, EventArgs e)
        {
            if (!IsValid)
                return;

            // The selected value is the environment id written as text when the list was filled.
            StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, int.Parse(ddlEnvironments.SelectedValue)).ExecuteNonQuery();

            // Returns to the step list for the same application and workflow.
            Response.Redirect(ManageWorkflowStepsPage.BuildUrl(ApplicationId, workflowId));
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(ManageWorkflowStepsPage.BuildUrl(ApplicationId, workflowId));
        }
        
        protected override Privobex.BuildMaster.Web.Security.SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTask.Workflow_Execute_AddWorkflowSteps }; }
        }
    }
}
