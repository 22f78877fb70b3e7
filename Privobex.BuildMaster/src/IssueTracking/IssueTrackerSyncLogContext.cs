using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility;

namespace Privobex.BuildMaster.IssueTracking
{
    /// <summary>
    /// Used to provide context for syncing issues, so users can click a link to see the source provider configuration when they look at a log file.
    /// </summary>
    [System.Serializable]
    public sealed class IssueTrackerSyncLogContext : SimpleBuildMasterContext, IBuildMasterLogContext, IGenericBuildMasterContext
    {
        /// <summary>
        /// Application group is left null; the context identifies the application, the optional
        /// release and the issue tracker provider for the log link.
        /// </summary>
        public IssueTrackerSyncLogContext(Applications_Extended application, string releaseNumber = null)
            : base(null, application.Application_Id, releaseNumber)
        {
            this.ProviderId = application.IssueTracking_Provider_Id;
        }
        /// <summary>
        /// Used inside SyncIssues, where only the release and the provider ID are at hand.
        /// </summary>
        public IssueTrackerSyncLogContext(Releases_Slim release, int issueTrackerProviderId)
            : base(null, release.Application_Id, release.Release_Number)
        {
            this.ProviderId = issueTrackerProviderId;
        }

        /// <summary>
        /// Nullable because the application constructor copies a provider ID that may not be set.
        /// </summary>
        public int? ProviderId { get; private set; }
        public int? ScheduleId => null;
        public int? RequirementId => null;
        public int? EventListenerId => null;

        /// <summary>
        /// Sync log entries never raise a header notification.
        /// </summary>
        public bool DisplayHeaderNotification => false;
    }
}
