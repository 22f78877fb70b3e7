/*
 * Renders one application's release history page: a heading, a sentence-like filter for count,
 * status and workflow, and a ReleaseHistory list driven by those choices. CreateChildControls
 * builds the three ListSnippet filters from fixed options and the application's workflows, then
 * seeds the list control from their current selections. The Load handler copies the selections
 * onto the list control again, so the list follows the selection the snippets hold at Load, not
 * only the one they held when they were created.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.Security;
using static Privobex.BuildMaster.Util;
using System.Linq;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    internal sealed class History : ReleasePageBase
    {
        /// <summary>
        /// Built in CreateChildControls and read again in the Load handler; the list control's
        /// three filter values come from their SelectedItem values.
        /// </summary>
        private ListSnippet workflowSnippet;
        private ListSnippet countSnippet;

        private ListSnippet statusSnippet;
        private ReleaseHistory ctlReleaseHistory;

        public History()
        {
            Load += (s, e) => 
            {
                // Forces CreateChildControls to have run, so the snippets and ctlReleaseHistory
                // exist before they are read; without this call these fields could still be null
                // at Load.
                EnsureChildControls();
                ctlReleaseHistory.ReleaseCount = countSnippet.SelectedItem.Value.ParseN();
                ctlReleaseHistory.ReleaseStatus = statusSnippet.SelectedItem.Value;
                ctlReleaseHistory.WorkflowId = workflowSnippet.SelectedItem.Value.ParseN();
            };
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.ReleaseProgramDeploymentView }; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var app = StoredProcs.Applications_GetApplication(ApplicationId).ExecuteDataRow();
            Title = app["Application_Name"] + " Release History";

            // controls the "workflow" filter section
            this.workflowSnippet = new ListSnippet();
            // The "any" option carries "0", which reaches WorkflowId through ParseN in the same
            // way as a real workflow id.
            this.workflowSnippet.Items.Add(new ListSnippetItem("any", "0"));

            var wfs = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, "Y").Execute();
            this.workflowSnippet.Items.AddRange(
                wfs.Select(w => new ListSnippetItem(w.Workflow_Name, w.Workflow_Id.ToString()))
            );

            // controls the "show" filter section
            this.countSnippet = new ListSnippet();
            this.countSnippet.Name = "Count";
            this.countSnippet.Items.Add(new ListSnippetItem("all", "0"));
            this.countSnippet.Items.Add(new ListSnippetItem("last 25", "25"));
            this.countSnippet.Items.Add(new ListSnippetItem("last 50", "50"));
            this.countSnippet.Items.Add(new ListSnippetItem("last 100", "100"));

            // controls the "status" filter section
            this.statusSnippet = new ListSnippet();
            this.statusSnippet.Name = "Status";
            // The "any" status passes an empty string as ReleaseStatus, and the "canceled" label
            // maps to the value "Cancelled".
            this.statusSnippet.Items.Add(new ListSnippetItem("any", ""));
            this.statusSnippet.Items.Add(new ListSnippetItem("active", "Active"));
            this.statusSnippet.Items.Add(new ListSnippetItem("deployed", "Deployed"));
            this.statusSnippet.Items.Add(new ListSnippetItem("canceled", "Cancelled"));

            if (!this.IsPostBack)
            {
                // Only on the first request, a workflowId in the query string replaces every
                // choice, including "any", with that single workflow, so it is the one selected.
                // int.Parse throws on non-numeric text. On postbacks the full list with "any" is
                // built again.
                if (!string.IsNullOrEmpty(Request.QueryString["workflowId"]))
                {
                    var w = StoredProcs.Workflows_GetWorkflow(int.Parse(Request.QueryString["workflowId"])).ExecuteDataRow();

                    workflowSnippet.Items.Clear();
                    workflowSnippet.Items.Add(new ListSnippetItem(w["Workflow_Name"].ToString(), w["Workflow_Id"].ToString()));                    
                    
                }
            }

            // Seeded from the selections at creation time; the Load handler overwrites
            // ReleaseCount, ReleaseStatus and WorkflowId afterwards.
            ctlReleaseHistory = new ReleaseHistory()
            {
                ApplicationId = this.ApplicationId,
                ReleaseCount = countSnippet.SelectedItem.Value.ParseN(),
                ReleaseStatus = statusSnippet.SelectedItem.Value,
                WorkflowId = workflowSnippet.SelectedItem.Value.ParseN(),
                ShowColumnNames = true
            };


            // The snippets are added in an order that reads as one sentence, for example "Show
            // last 25 releases in active status with any workflow".
            MainContent.Add(
                new PageHeading()
                {
                    Title = Title
                },
                new FilterString()
                {
                    Snippets =
                    {
                        new TextSnippet() { Text = "Show" },
                        this.countSnippet,
                        new TextSnippet() { Text = "releases in" },
                        this.statusSnippet,
                        new TextSnippet() { Text = "status" },
                        new TextSnippet() { Text = "with" },
                        this.workflowSnippet,
                        new TextSnippet() { Text = "workflow" },
                    }
                },
                this.ctlReleaseHistory
            );
        }
    }
}
