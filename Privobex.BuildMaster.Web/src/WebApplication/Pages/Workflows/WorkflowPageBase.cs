/*
 * Base for workflow pages that loads, on first use, the workflow named by the WorkflowId
 * query-string value and checks basic workflow access against that workflow's application.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    internal abstract class WorkflowPageBase : CanonicalPageBase, IPrivilegesValidater
    {
        private Lazy<Workflows_GetWorkflow.Workflows_GetWorkflow_Output> getWorkflowOutput;
        private Lazy<Data.Tables.Workflows_Extended> getWorkflow;

        public WorkflowPageBase()
        {
            // The stored procedure runs only on first read, so WorkflowId must already be bound by
            // then; reading it too early would query with the default 0.
            this.getWorkflowOutput = new Lazy<Workflows_GetWorkflow.Workflows_GetWorkflow_Output>(() => StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute());
            // Reads the cached procedure output, so Workflow and WorkflowOutput share one database
            // call; First throws if no row matches.
            this.getWorkflow = new Lazy<Data.Tables.Workflows_Extended>(() => this.getWorkflowOutput.Value.Workflows_Extended.First());
        }

        [QueryStringArgument]
        public int WorkflowId { get; set; }

        public Data.Tables.Workflows_Extended Workflow
        {
            get { return this.getWorkflow.Value; }
        }
        public Workflows_GetWorkflow.Workflows_GetWorkflow_Output WorkflowOutput
        {
            get { return this.getWorkflowOutput.Value; }
        }

        public void ValidatePrivileges()
        {
            // Reading Workflow here triggers the lazy load, so the privilege check needs a
            // workflow that exists.
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowBasicAccess, applicationId: this.Workflow.Single_Application_Id);
        }
    }
}
