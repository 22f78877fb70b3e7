/*
 * Shows the editor for one workflow, identified by the WorkflowId query argument. It loads the
 * workflow to get its name, builds the page title from it, and hands the id to a WorkflowEditor
 * placed under a breadcrumb and heading.
 */
using System.Linq;
using TH = System.Threading;
using System;
using System.Linq.Expressions;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows
{
    [PageTitle("Edit Workflow")]
    [CanonicalUrl("/administration/workflows/edit")]
    [SecuredTaskRequired(SecuredTask.ViewProcessTemplates)]
    [Tag("workflows")]
    internal sealed class EditWorkflowPage : BuildMasterPage
    {
        /// <summary>
        /// Filled from the query string; BuildUrl writes the same "WorkflowId" argument name, so
        /// the two must stay in step.
        /// </summary>
        [QueryStringArgument]
        public Int32 WorkflowId { get; set; }

        public static String BuildUrl(int workflowId)
        {
            return PageBase.BuildBaseUrl<EditWorkflowPage>(Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            // Only the first returned row is used. If no row comes back, the next check throws, so
            // an unknown id fails the request instead of rendering an empty editor.
            var workflow = StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.FirstOrDefault();

            if (workflow == null)
                throw new InvalidOperationException("Workflow not found.");

            // Set before the breadcrumb and heading are built because both read this.Title.
            // Example: a workflow named Release gives "Edit Release Workflow".
            this.Title = "Edit " + workflow.Workflow_Name + " Workflow";

            var editor = new WorkflowEditor
            {
                WorkflowId = this.WorkflowId
            };

            this.MainContent.Add(
                new Breadcrumb
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Workflows", WorkflowOverviewPage.BuildUrl() },
                    { this.Title, String.Empty }
                },
                new PageHeading { Title = this.Title },
                new WhiteBox(editor)
            );
        }
    }
}
