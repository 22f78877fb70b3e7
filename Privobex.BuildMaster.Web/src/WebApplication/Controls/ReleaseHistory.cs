using Privobex.BuildMaster.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// The latest releases of an application (at most ReleaseCount, all when null): the release number
    /// as a link, its pipeline, status and latest build.
    /// </summary>
    internal sealed class ReleaseHistory : Div
    {
        public int ApplicationId { get; set; }
        public int? ReleaseCount { get; set; }
        public bool ShowColumnNames { get; set; }
        /// <summary>Only the releases of this status (all when null or empty).</summary>
        public string ReleaseStatus { get; set; }
        /// <summary>Only the releases on this workflow (all when null or 0).</summary>
        public int? WorkflowId { get; set; }
        /// <summary>Only the releases on this pipeline (all when null or 0).</summary>
        public int? PipelineId { get; set; }
        /// <summary>Only the releases that include this deployable (all when null or 0).</summary>
        public int? DeployableId { get; set; }
        /// <summary>
        /// When set, the rows can be dragged to resequence the releases; each move is posted to this
        /// handler with the rows numbered from 1, newest first.
        /// </summary>
        public System.Action<System.Web.HttpContext> MakeSortableDelegate { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            var table = this.MakeSortableDelegate == null ? new StyledTable() : new Privobex.BuildMaster.Web.Controls.SortableStyledTable { MakeSortableDelegate = this.MakeSortableDelegate, AjaxData = "applicationId: " + this.ApplicationId };
            if (this.ShowColumnNames)
                table.Rows.Add(new StyledTableHeaderRow("Release", "Pipeline", "Status", "Latest Build"));

            int? count = this.ReleaseCount > 0 ? this.ReleaseCount : null;
            bool byWorkflow = this.WorkflowId > 0 || this.PipelineId > 0 || this.DeployableId > 0;
            var releases = StoredProcs.Releases_GetReleases(this.ApplicationId, string.IsNullOrEmpty(this.ReleaseStatus) ? null : this.ReleaseStatus, null, byWorkflow ? null : count).Execute();
            if (byWorkflow)
            {
                var withDeployable = this.DeployableId > 0
                    ? new System.Collections.Generic.HashSet<int>(DB.Releases_GetReleaseDeployables(this.ApplicationId).Where(d => d.Deployable_Id == this.DeployableId).Select(d => d.Release_Id))
                    : null;
                releases = releases
                    .Where(r => !(this.WorkflowId > 0) || r.Workflow_Id == this.WorkflowId)
                    .Where(r => !(this.PipelineId > 0) || r.Pipeline_Id == this.PipelineId)
                    .Where(r => withDeployable == null || withDeployable.Contains(r.Release_Id))
                    .Take(count ?? int.MaxValue).ToList();
            }
            int rowId = 0;
            foreach (var r in releases)
            {
                var cells = new object[] { new ReleaseNumber(r), r.Pipeline_Name ?? string.Empty, r.ReleaseStatus_Name, r.Latest_Build_Number ?? string.Empty };
                if (table is Privobex.BuildMaster.Web.Controls.SortableStyledTable sortable)
                    sortable.AddRow((++rowId).ToString(), cells);
                else
                    table.Rows.Add(new StyledTableRow(cells));
            }

            if (releases.Count == 0)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no releases.") { ColumnSpan = 4 }));

            this.Controls.Add(table);
        }
    }
}
