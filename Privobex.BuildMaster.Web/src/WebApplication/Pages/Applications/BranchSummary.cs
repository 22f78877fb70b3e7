/*
 * Renders a repository monitor's branches as a two-column table of branch name and recorded
 * commit. The rows are capped at an optional count, and a 'view all' link to the full list appears
 * when more branches exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.RepositoryMonitors;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    internal sealed class BranchSummary : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Exact, case-insensitive match on 'master' or 'default'; such branches sort before all
        /// others, the rest by name.
        /// </summary>
        private static readonly Regex defaultBranchRegex = new Regex("^(master|default)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly int branchCount;
        private readonly RepositoryMonitors_Extended monitor;
        private readonly RepositoryMonitorStates[] states;

        public BranchSummary(RepositoryMonitors_Extended monitor, IList<RepositoryMonitorStates> states, int? branchCount)
        {
            this.branchCount = branchCount ?? int.MaxValue;
            this.monitor = monitor;
            // One state beyond the cap is kept only so Initialize can tell whether more exist.
            // With branchCount 3 and ten states, four are kept, three are shown and the link row
            // is added. A null count keeps all.
            this.states = states
                .OrderBy(s => defaultBranchRegex.IsMatch(s.Branch_Name) ? 0 : 1)
                .ThenBy(s => s.Branch_Name)
                .Take(branchCount == null ? int.MaxValue : branchCount.Value + 1)
                .ToArray();
        }

        /// <summary>
        /// Read in Initialize, so it must be set before the control initializes.
        /// </summary>
        public bool ShowHeader { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            if (this.states.Length == 0)
            {
                this.Controls.Add(new I("no branches recorded"));
                return;
            }
            
            var table = new StyledTable();
            if (this.ShowHeader)
                table.Rows.Add(new StyledTableHeaderRow("Branch", "Commit"));

            foreach (var state in this.states.Take(this.branchCount))
            {
                // Each stored state is deserialized and cast to RepositoryCommit; any other type
                // there throws InvalidCastException.
                var commit = (RepositoryCommit)state.RepositoryState_Configuration.DeserializeFromPersistedObjectXml();
                table.Rows.Add(new StyledTableRow(state.Branch_Name, commit.GetFriendlyDescription()));
            }
            // The link row spans both columns and is right-aligned.
            if (this.states.Length > this.branchCount)
                table.Rows.Add(new StyledTableRow(
                    new StyledTableCell(new SecuredModalHyperLink() { InnerText = "view all", Href = RepositoryMonitorStatesPage.BuildUrl(this.monitor.RepositoryMonitor_Id) })
                    {
                        ColumnSpan = 2,
                        Style = "text-align:right;"
                    })
                );

            this.Controls.Add(table);
        }
    }
}
