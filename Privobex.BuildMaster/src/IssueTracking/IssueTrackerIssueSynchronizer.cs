/*
 * Copies issues from each application's configured issue-tracker provider into BuildMaster's issue
 * table, one release at a time. SyncIssuesInAllApplications selects the applications that have a
 * provider id and calls SyncIssuesInApplication for each. That method picks either all active
 * releases or one named release and calls SyncIssuesInRelease for each. SyncIssuesInRelease
 * creates and configures the provider, reads the existing issues keyed by tracker id, and hands
 * the external issues to SyncIssues, which updates matching issues, creates new ones and deletes
 * the rest. Errors are caught at each level and reported through the MessageLogged event instead
 * of being thrown, except when SyncIssuesInApplication is given a null application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.IssueTrackerConnections;
using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.IssueTracking
{
    /// <summary>
    /// Synchronizes cached issues with internal tables used by BuildMaster.
    /// </summary>
    public sealed class IssueTrackerIssueSynchronizer : ILogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IssueTrackerIssueSynchronizer"/> class.
        /// </summary>
        public IssueTrackerIssueSynchronizer()
        {
        }

        /// <summary>
        /// Gets or sets the category attached to messages logged by the synchronizer.
        /// </summary>
        public string LogCategory { get; set; }

        /// <summary>
        /// Gets or sets whether BuildMaster issues not present in the remote issue tracker should be deleted.
        /// </summary>
        public bool DeleteBuildMasterIssues { get; set; }

        /// <summary>
        /// Triggered when a message is logged by the synchronizer.
        /// </summary>
        public event EventHandler<LogMessageEventArgs> MessageLogged;

        /// <summary>
        /// Synchronizes all issues in all applications that use issue trackers.
        /// </summary>
        public void SyncIssuesInAllApplications()
        {
            // An exception here, including one from reading the application list, ends the whole
            // run. Errors inside one application are caught by SyncIssuesInApplication itself, so
            // the remaining applications still run.
            try
            {
                this.LogDebug("Getting list of applications with issue trackers...");

                // ToList runs the query once, so Count and the loop below see the same set of
                // applications.
                var allApplications = new Context(false).Applications_GetApplications(null, null).Where(a => a.IssueTracking_Provider_Id.HasValue).ToList();
                this.LogDebug("{0} applications with issue trackers found.", allApplications.Count);

                foreach (var application in allApplications)
                {
                    this.SyncIssuesInApplication(application);
                }
            }
            catch (Exception ex)
            {
                // The log context is null because this failure is not tied to a single
                // application.
                this.LogWithContext(MessageLevel.Error, "Unhandled exception synchronizing issues: " + ex.Message, ex.ToString(), null);
            }
        }
        /// <summary>
        /// Synchronizes the issues in applications.
        /// </summary>
        /// <param name="application">Application whos issues are to be synchronized</param>
        public void SyncIssuesInApplication(Applications_Extended application)
        {
            // A null release number selects every active release of the application.
            this.SyncIssuesInApplication(application, null);
        }
        /// <summary>
        /// Synchronizes the issues in releases.
        /// </summary>
        /// <param name="application">Application whos releases are to be synchronized</param>
        /// <param name="releaseNumber">Release whos issues are to be synchronized</param>
        public void SyncIssuesInApplication(Applications_Extended application, string releaseNumber)
        {
            // This check sits outside the try, so a null application reaches the caller as an
            // exception instead of being logged.
            if (application == null)
                throw new ArgumentNullException("application");

            try
            {
                // Public callers can pass any application. Without a provider id, the method logs
                // the problem and returns before any release is touched.
                if (application.IssueTracking_Provider_Id == null)
                {
                    this.LogError("Sync failed; application {0} does not have an associated issue tracker.", application.Application_Name);
                    return;
                }

                // A null filter means the provider is never given a category filter; see the check
                // in SyncIssuesInRelease.
                string[] categoryFilter = !string.IsNullOrEmpty(application.IssueTracking_CategoryIdList_Text)
                    ? Persistence.DeserializeToStringArray(application.IssueTracking_CategoryIdList_Text)
                : null;

                IEnumerable<Releases_Slim> releases;
                if (releaseNumber == null)
                {
                    this.LogDebug("Syncing issues for all active releases in {0}.", application.Application_Name);

                    releases = DB.Releases_GetReleasesSlim(application.Application_Id, ReleaseStatus.Active, null);
                }
                else
                {
                    this.LogDebug("Syncing issues for {0} release {1}.", application.Application_Name, releaseNumber);
                    // If this lookup yields null, SyncIssuesInRelease throws
                    // ArgumentNullException, and the catch at the end of this method logs it.
                    releases = new[] { DB.Releases_GetReleaseSlim(application.Application_Id, releaseNumber) };
                }

                foreach (var release in releases)
                    this.SyncIssuesInRelease(application, release, categoryFilter);

                // This runs after the per-release syncs, whether or not they succeeded, and
                // deletes every issue in the query result that is flagged as a BuildMaster issue.
                if (this.DeleteBuildMasterIssues)
                {
                    this.LogDebug("\"Delete BuildMaster issues\" option was selected...");

                    IEnumerable<Issues_Extended> bmIndices = DB.Issues_GetIssues(application.Application_Id, releaseNumber, null);

                    // ToList materializes the issues before any deletion, so deleting rows does
                    // not disturb an open enumeration of the query.
                    bmIndices = bmIndices.Where(i => (bool)i.BuildMasterIssue_Indicator).ToList();

                    foreach (var issue in bmIndices)
                    {
                        this.LogDebug("Deleting BuildMaster issue {0}...", issue.Issue_Id);
                        DB.Issues_DeleteIssue(issue.Application_Id, issue.Issue_Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // The context carries the application and release number, so the log entry can be
                // traced back to the provider setup.
                this.LogWithContext(MessageLevel.Error, "Error synchronizing issues for application " + application.Application_Name + ": " + ex.Message, ex.ToString(), new IssueTrackerSyncLogContext(application, releaseNumber));
            }
        }

        /// <summary>
        /// Syncs one release: it creates the provider, applies the category filter and variable
        /// replacements, fetches the external issues by whichever API the provider supports, and
        /// reconciles them. Any failure is logged with a context for this release, so the other
        /// releases of the application still run.
        /// </summary>
        private void SyncIssuesInRelease(Applications_Extended application, Releases_Slim release, string[] categoryFilter)
        {
            if (application == null)
                throw new ArgumentNullException("application");
            if (release == null)
                throw new ArgumentNullException("release");

            try
            {
                this.LogDebug("Initializing provider {0} for application {1}, release {2}...", application.IssueTracking_Provider_Id, application.Application_Name, release.Release_Number);
                // The provider is disposed when this block ends. The legacy Select below is lazy,
                // so its issues are pulled from the provider while SyncIssues iterates them, and
                // that must happen inside this block.
                using (var provider = Util.Providers.CreateProviderFromId<IssueTrackingProviderBase>(application.IssueTracking_Provider_Id.Value))
                {
                    this.LogDebug("Provider initialized ({0}).", provider.GetType().Name);
                    var catFilterable = provider as ICategoryFilterable;
                    // The filter is applied only when the provider supports category filtering and
                    // the application has a filter; otherwise the provider keeps its own setting.
                    if (catFilterable != null && categoryFilter != null)
                        catFilterable.CategoryIdFilter = categoryFilter;

                    this.LogDebug("Applying variable replacements to provider...");
                    // The context combines the application group, application and release number,
                    // so variables resolve for this particular release.
                    var context = new SimpleBuildMasterContext(application.ApplicationGroup_Id, application.Application_Id, release.Release_Number);
                    Util.Variables.ApplyVariableReplacementsToPersistentProperties(provider, new BuildMaster.Variables.LegacyVariableEvaluationContext(context));
                    this.LogDebug("Variables applied.");

                    this.LogDebug("Syncing issues for {0} release {1}.", application.Application_Name, release.Release_Number);
                    // The existing issues are read before the tracker is contacted. The map's
                    // case-insensitive keys let SyncIssues match tracker ids regardless of case.
                    var bmIssues = GetAllIssues(application.Application_Id, release.Release_Number);

                    var connectionBase = provider as IssueTrackerConnectionBase;
                    // Providers that derive from IssueTrackerConnectionBase use the connection
                    // API, which takes the application's filter configuration. All other providers
                    // go through the legacy GetIssues path.
                    if (connectionBase != null)
                    {
                        this.LogDebug("Provider implements IssueTrackerConnectionBase.");
                        IssueTrackerApplicationConfigurationBase config = null;
                        // The filter configuration is optional. When it is absent, a null config
                        // is passed into the connection context.
                        if (!string.IsNullOrEmpty(application.IssueTracking_Filter_Configuration))
                        {
                            config = (IssueTrackerApplicationConfigurationBase)Persistence.DeserializeFromPersistedObjectXml(application.IssueTracking_Filter_Configuration);
                            Util.Variables.ApplyVariableReplacementsToPersistentProperties(config, new BuildMaster.Variables.LegacyVariableEvaluationContext(context));
                        }

                        this.LogDebug("Getting issues for release {0}...", release.Release_Number);
                        var externalConnectionContext = new IssueTrackerConnectionContext(application.ApplicationGroup_Id, application.Application_Id, release.Release_Number, config);
                        var externalIssues = connectionBase.EnumerateIssues(externalConnectionContext);

                        this.SyncIssues(externalIssues, bmIssues, release, application.IssueTracking_Provider_Id.Value);
                    }
                    else
                    {
                        this.LogDebug("Provider is a legacy provider.");
                        this.LogDebug("Getting issues for release {0}...", release.Release_Number);
                        // Each legacy issue is wrapped so that SyncIssues sees one interface for
                        // both kinds of provider.
                        var externalIssues = provider.GetIssues(release.Release_Number).Select(i => new WrappedLegacyIssue(i, provider));

                        this.SyncIssues(externalIssues, bmIssues, release, application.IssueTracking_Provider_Id.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogWithContext(MessageLevel.Error, "Error synchronizing issues for application " + application.Application_Name + " release " + release.Release_Name + ": " + ex.Message, ex.ToString(), new IssueTrackerSyncLogContext(application, release.Release_Number));
            }
        }
        /// <summary>
        /// Reconciles external issues with the BuildMaster issues of one release. The delete set
        /// starts with every known tracker id, and each id seen externally is removed from it;
        /// whatever remains is deleted. Example: BuildMaster holds A-1 and A-2, and the tracker
        /// returns a-1 and A-3. Then A-1 is updated, because matching ignores case, A-3 is created,
        /// and A-2 is deleted.
        /// </summary>
        private void SyncIssues(IEnumerable<IIssueTrackerIssue> externalIssues, Dictionary<string, Issues_Extended> bmIssues, Releases_Slim release, int issueTrackingProviderId)
        {
            var issueTrackerIdsToDelete = new HashSet<string>(bmIssues.Keys, StringComparer.OrdinalIgnoreCase);

            foreach (var externalIssue in externalIssues)
            {
                try
                {
                    // The id is removed before any database work, so an issue whose update fails
                    // below is still kept rather than deleted.
                    issueTrackerIdsToDelete.Remove(externalIssue.Id);
                    this.LogDebug("Syncing external issue {0}...", externalIssue.Id);

                    var bmIssue = bmIssues.GetValueOrDefault(externalIssue.Id);
                    if (bmIssue != null)
                    {
                        this.LogDebug("Issue found in BuildMaster; updating...");
                        // Only the tracker-sourced fields are overwritten here; the submitter and
                        // submission date from creation are not passed.
                        DB.Issues_UpdateIssue(
                            Application_Id: bmIssue.Application_Id,
                            Issue_Id: bmIssue.Issue_Id,
                            Release_Number: release.Release_Number,
                            Issue_Type: externalIssue.Type,
                            Issue_Title: externalIssue.Title,
                            Issue_Description: externalIssue.Description,
                            Closed_Indicator: externalIssue.IsClosed,
                            IssueTracker_Status_Text: externalIssue.Status,
                            IssueTracker_URL: externalIssue.Url,
                            LastUpdated_Date: DateTime.UtcNow,
                            Fixed_BuildNumber: null,
                            Fixed_PackageNumber: null
                        );
                    }
                    else
                    {
                        this.LogDebug("Issue not found in BuildMaster; creating...");
                        // On create, null type, title and description become empty strings. The
                        // update path passes them through unchanged. Legacy issues always have a
                        // null Type, so they are stored with an empty type.
                        DB.Issues_CreateIssue(
                            Application_Id: release.Application_Id,
                            Release_Number: release.Release_Number,
                            Issue_Type: externalIssue.Type ?? string.Empty,
                            Issue_Title: externalIssue.Title ?? string.Empty,
                            Issue_Description: externalIssue.Description ?? string.Empty,
                            Closed_Indicator: externalIssue.IsClosed,
                            Fixed_BuildNumber: null,
                            Issue_Submitter: externalIssue.Submitter,
                            Issue_SubmittedDate: externalIssue.SubmittedDate,
                            IssueTracker_IssueId_Text: externalIssue.Id,
                            IssueTracker_Status_Text: externalIssue.Status,
                            LastUpdated_Date: DateTime.UtcNow,
                            IssueTracker_URL: externalIssue.Url,
                            Fixed_PackageNumber: null
                        );
                    }
                }
                catch (Exception ex)
                {
                    // The catch is per issue, so one failing issue does not stop the rest of the
                    // batch.
                    this.LogWithContext(MessageLevel.Error, "Unable to synchronize issue: " + ex.Message, ex.ToString(), new IssueTrackerSyncLogContext(release, issueTrackingProviderId));
                }
            }

            // The ids left here were not returned by the tracker in this run.
            foreach (var issueTrackerId in issueTrackerIdsToDelete)
            {
                try
                {
                    var bmIssue = bmIssues.GetValueOrDefault(issueTrackerId);
                    if (bmIssue != null)
                    {
                        this.LogDebug("Deleting issue (IssueTrackerID={0}) from BuildMaster because it was not found in the external issue tracker...", issueTrackerId);
                        DB.Issues_DeleteIssue(bmIssue.Application_Id, bmIssue.Issue_Id);
                    }
                    else
                    {
                        this.LogWarning("Attempted to delete issue (IssueTrackerID={0}), but issue was not found in BuildMaster.", issueTrackerId);
                    }
                }
                catch (Exception ex)
                {
                    this.LogWithContext(MessageLevel.Error, "Unable to delete issue from BuildMaster: " + ex.Message, ex.ToString(), new IssueTrackerSyncLogContext(release, issueTrackingProviderId));
                }
            }
        }

        /// <summary>
        /// Maps tracker id to issue for one release. Issues without a tracker id are left out, so
        /// SyncIssues never deletes them. Ids that differ only in case are grouped first, and only
        /// the first issue is kept, because ToDictionary would throw on duplicate keys. For
        /// example, rows ISS-1 and iss-1 give a single entry.
        /// </summary>
        private static Dictionary<string, Issues_Extended> GetAllIssues(int applicationId, string releaseNumber)
        {
            return new Context(false).Issues_GetIssues(applicationId, releaseNumber, null)
                .Where(i => !string.IsNullOrEmpty(i.IssueTracker_IssueId_Text))
                .GroupBy(i => i.IssueTracker_IssueId_Text, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(i => i.Key, i => i.First(), StringComparer.OrdinalIgnoreCase);
        }

        private void OnMessageLogged(LogMessageEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            // The delegate is copied to a local, so a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = this.MessageLogged;
            if (handler != null)
                handler(this, e);
        }
        private void LogWithContext(MessageLevel logLevel, string message, string details, IssueTrackerSyncLogContext context)
        {
            // Empty or null messages are dropped without raising the event.
            if (string.IsNullOrEmpty(message))
                return;

            var e = new LogMessageEventArgs(logLevel, message, this.LogCategory, details, context);
            this.OnMessageLogged(e);
        }

        /// <summary>
        /// Presents a legacy issue through the IIssueTrackerIssue interface. Type and Submitter are
        /// always null, and SubmittedDate returns the current UTC time on every read. IsClosed and
        /// Url call the provider on each access, so they must be read before the provider is
        /// disposed.
        /// </summary>
        private sealed class WrappedLegacyIssue : IIssueTrackerIssue
        {
            private IssueTrackerIssue legacyIssue;
            private IssueTrackingProviderBase legacyProvider;

            public WrappedLegacyIssue(IssueTrackerIssue legacyIssue, IssueTrackingProviderBase legacyProvider)
            {
                this.legacyIssue = legacyIssue;
                this.legacyProvider = legacyProvider;
            }

            public string Id { get { return legacyIssue.IssueId; } }
            public string Status { get { return legacyIssue.IssueStatus; } }
            public string Type { get { return null; } }
            public string Title { get { return legacyIssue.IssueTitle; } }
            public string Description { get { return legacyIssue.IssueDescription; } }
            public string Submitter { get { return null; } }
            public DateTime SubmittedDate { get { return DateTime.UtcNow; } }
            public bool IsClosed { get { return legacyProvider.IsIssueClosed(legacyIssue); } }
            public string Url { get { return legacyProvider.GetIssueUrl(legacyIssue); } }
        }

        #region ILogger Members

        /// <summary>
        /// Raises the event with only a level and a message, without the category, details or
        /// context that LogWithContext adds.
        /// </summary>
        void ILogger.Log(MessageLevel logLevel, string message)
        {
            this.OnMessageLogged(new LogMessageEventArgs(logLevel, message));
        }

        #endregion
    }
}
