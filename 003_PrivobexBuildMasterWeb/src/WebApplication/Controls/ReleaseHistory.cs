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

        protected override void Initialize()
        {
            base.Initialize();

            var table = new StyledTable();
            if (this.ShowColumnNames)
                table.Rows.Add(new StyledTableHeaderRow("Release", "Pipeline", "Status", "Latest Build"));

            int? count = this.ReleaseCount > 0 ? this.ReleaseCount : null;
            bool byWorkflow = this.WorkflowId > 0;
            var releases = StoredProcs.Releases_GetReleases(this.ApplicationId, string.IsNullOrEmpty(this.ReleaseStatus) ? null : this.ReleaseStatus, null, byWorkflow ? null : count).Execute();
            if (byWorkflow)
                releases = releases.Where(r => r.Workflow_Id == this.WorkflowId).Take(count ?? int.MaxValue).ToList();
            foreach (var r in releases)
                table.Rows.Add(new StyledTableRow(new ReleaseNumber(r), r.Pipeline_Name ?? string.Empty, r.ReleaseStatus_Name, r.Latest_Build_Number ?? string.Empty));

            if (releases.Count == 0)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no releases.") { ColumnSpan = 4 }));

            this.Controls.Add(table);
        }
    }
}
