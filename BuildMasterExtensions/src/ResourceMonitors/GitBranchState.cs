/*
 * Records the commit that a monitored Git branch points to, as a resource monitor state that can
 * be compared with earlier states. The commit id is held as a GitObjectId and is persisted through
 * the Hash string, whose setter parses the string back into an id. States are built from stored
 * remote-branch records. Only the commit id takes part in equality, so a change in the pull
 * request flag alone does not count as a new state.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    [DisplayName("Branch")]
    public sealed class GitBranchState : ResourceMonitorState
    {
        private GitObjectId objectId;

        [Persistent]
        public string Hash
        {
            get { return this.objectId.ToString(); }
            set { this.objectId = new GitObjectId(value); }
        }

        /// <summary>
        /// Not marked Persistent, so it is not saved with Hash; it is filled in only by
        /// FromRemoteBranch.
        /// </summary>
        internal bool OpenPullRequest { get; set; }

        public byte[] ToArray()
        {
            return objectId.ToArray();
        }

        public static GitBranchState FromRemoteBranch(RemoteRepositoryBranches remoteBranch) =>
            new GitBranchState()
            {
                objectId = new GitObjectId(remoteBranch.GitCommit_Hash),
                OpenPullRequest = remoteBranch.OpenPullRequest_Indicator
            };

        /// <summary>
        /// Returns false for null or for a state of another type; OpenPullRequest is ignored.
        /// </summary>
        public override bool Equals(ResourceMonitorState other)
        {
            var state = other as GitBranchState;
            return state != null && this.objectId == state.objectId;
        }

        public override int GetHashCode()
        {
            // Hashes the string form of the same id that Equals compares, so equal states get
            // equal hash codes.
            return this.Hash.GetHashCode();
        }

        public override RichDescription GetDescription()
        {
            return new RichDescription(this.objectId.ToString("s"));
        }
    }
}
