/*
 * Base for workflow pages that take a WorkflowId from the query string and load that workflow
 * lazily, at most once per page instance, the first time Workflow or ApplicationId is read.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Workflows)]
    internal abstract class WorkflowPageBase : ApplicationPageBase
    {
        private Lazy<Workflows_Extended> getWorkflow;

        protected WorkflowPageBase()
        {
            this.getWorkflow = new Lazy<Workflows_Extended>(() => StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.First());
        }

        [QueryStringArgument]
        public int WorkflowId { get; set; }

        /// <summary>
        /// The application id comes from the loaded workflow, so reading it runs the workflow
        /// query; First throws if no workflow has that id.
        /// </summary>
        public override int ApplicationId
        {
            get { return this.Workflow.Application_Id; }
        }
        public Workflows_Extended Workflow
        {
            get { return this.getWorkflow.Value; }
        }
    }
}
