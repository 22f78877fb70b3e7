/*
 * Reports the current commit of each branch of a Git repository resource whose name passes the
 * branch filter. If OnlyPullRequests is set, only branches with an open pull request are reported.
 * Branch records come from the database row for the monitor's secure resource, not from the
 * repository itself. Results are keyed by branch name without regard to case.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    [DisplayName("Git Repository Monitor")]
    [Description("Monitors branches in a Git repository for new commits")]
    [CustomEditor(typeof(GitRepositoryMonitorEditor))]
    public sealed class GitRepositoryMonitor : ResourceMonitor<GitBranchState, GitRepository>
    {
        [Persistent]
        public bool OnlyPullRequests { get; set; }
        [Persistent]
        public string BranchFilter { get; set; }
        [Persistent]
        public string LegacyProperties { get; set; }

        /// <summary>
        /// Matching rules, in order. A null name never matches. An empty filter, "*", or an exact
        /// match ignoring case always matches. A filter starting with '^' is a case-sensitive regex
        /// with a ten-second match timeout. A filter ending in '*' is a prefix match that ignores
        /// case. Anything else fails. For example, "release/6.*" trims to "release/6." and so
        /// matches "Release/6.1".
        /// </summary>
        public bool MatchesFilter(string branchName)
        {
            if (branchName == null)
                return false;

            if (string.IsNullOrEmpty(this.BranchFilter) || this.BranchFilter == "*" || this.BranchFilter.Equals(branchName, StringComparison.OrdinalIgnoreCase))
                return true;

            if (this.BranchFilter.StartsWith('^'))
            {
                // it's a regular expression
                var filter = new Regex(this.BranchFilter, RegexOptions.Singleline, TimeSpan.FromSeconds(10));
                return filter.IsMatch(branchName);
            }

            return this.BranchFilter.EndsWith('*') && branchName.StartsWith(this.BranchFilter.TrimEnd('*'), StringComparison.OrdinalIgnoreCase);

        }

        public override async Task<IReadOnlyDictionary<string, ResourceMonitorState>> GetCurrentStatesAsync(IResourceMonitorContext _context, CancellationToken cancellationToken)
        {
            // Casting requires the BuildMaster context; any other context type throws
            // InvalidCastException.
            var context = (BuildMasterResourceMonitorContext)_context;

            var (info, branches) = await DB
                .RemoteRepositories_GetRemoteRepositoryAsync(context.Model.ResourceInfo.SecureResource_Id)
                .ConfigureAwait(false);

            // Because keys ignore case, two branches whose names differ only in case make Add
            // throw ArgumentException.
            var stateMap = new Dictionary<string, ResourceMonitorState>(StringComparer.OrdinalIgnoreCase);

            foreach (var branch in branches)
            {
                var state = GitBranchState.FromRemoteBranch(branch);

                if (this.MatchesFilter(branch.GitBranch_Name))
                {
                    // The state is built before filtering so that its OpenPullRequest flag can be
                    // tested here.
                    if (!this.OnlyPullRequests || state.OpenPullRequest)
                        stateMap.Add(branch.GitBranch_Name, state);
                }
            }

            return stateMap;
        }

        public override RichDescription GetDescription()
        {
            var branch = AH.NullIf(this.BranchFilter, "*") ?? "all";
            var withPullRequest = this.OnlyPullRequests ? " with open pull requests." : "";

            return new RichDescription("Monitoring ", new Hilite(branch), " branches" + withPullRequest);
        }
    }
}
