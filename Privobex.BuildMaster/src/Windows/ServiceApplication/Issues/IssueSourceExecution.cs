/*
 * Refreshes the issues stored in BuildMaster from the configured issue sources.
 * ExecuteAsyncInternal chooses the releases, which can be one release, one application's active
 * releases or all active releases. It also chooses the sources, which can be one source or all of
 * them. For each source it keeps only the releases that source applies to. PullFromIssueSource
 * rebuilds the source for each release, enumerates its issues and records the pull time along with
 * any error. SyncIssues matches issues by external id: it updates matches, creates new issues and
 * deletes stored issues the source no longer returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Variables;
using Privobex.Diagnostics;
using Privobex.Extensibility.IssueSources;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication.Issues
{
    public sealed class IssueSourceExecution : GeneralExecution, Privobex.BuildMaster.GeneralExecutions.IApplicationGeneralExecution
    {
        [Privobex.Serialization.Persistent]
        public int? IssueSourceId { get; set; }

        [Privobex.Serialization.Persistent]
        public int? ApplicationId { get; set; }

        [Privobex.Serialization.Persistent]
        public int? ReleaseId { get; set; }

        /// <summary>
        /// The interface member cannot be null, so an unset application is reported as 0.
        /// </summary>
        int Privobex.BuildMaster.GeneralExecutions.IApplicationGeneralExecution.ApplicationId => this.ApplicationId ?? 0;

        /// <summary>
        /// With no execution context, messages go to the process-wide logger and no execution id is
        /// passed on.
        /// </summary>
        public Task ExecuteAsync() => this.ExecuteAsyncInternal(new StaticLogger());

        public override Task ExecuteAsync(IGeneralExecutionContext context) => this.ExecuteAsyncInternal(context.Log, context.ExecutionId);

        public Task ExecuteAsync(ILogSink logger) => this.ExecuteAsyncInternal(logger, null);

        private async Task ExecuteAsyncInternal(ILogSink logger, int? executionId = null)
        {
            // Debug messages and the per-source and per-release child scopes appear only when the
            // sink is a GeneralExecutionLogScope. For any other sink verboseLogger is null, so
            // those calls are skipped.
            var verboseLogger = logger as GeneralExecutionLogScope;
            logger = verboseLogger ?? logger;

            verboseLogger?.LogDebug("Waiting for extensions to load...");
            // Sources are deserialized from configuration later, so extensions must finish loading
            // first.
            await ExtensionsManager.WaitForInitializationAsync().ConfigureAwait(false);

            IList<Releases_Slim> releases;
            if (this.ReleaseId != null)
            {
                verboseLogger?.LogDebug($"Release (ID={this.ReleaseId}) specified, loading single release...");

                // The release is loaded by id first to get its application and number, which the
                // slim lookup needs.
                var releasEx = await DB.Releases_GetReleaseByIdAsync(this.ReleaseId).ConfigureAwait(false);
                if (releasEx == null)
                {
                    verboseLogger?.LogInformation("Release not found; cannot refresh issues.");
                    return;
                }

                releases = new List<Releases_Slim>
                {
                    await DB.Releases_GetReleaseSlimAsync(releasEx.Application_Id, releasEx.Release_Number).ConfigureAwait(false)
                };
                // The release's application replaces any ApplicationId already set, and every
                // source's enumeration context then reports it as ProjectId.
                this.ApplicationId = releasEx.Application_Id;
            }
            else
            {
                if (this.ApplicationId != null)
                {
                    verboseLogger?.LogDebug($"Application (ID={this.ApplicationId}) specified, loading active releases from application...");
                }
                else
                {
                    verboseLogger?.LogDebug($"Loading all active releases...");
                }

                // ApplicationId may be null here; the log branch above treats that as loading
                // active releases for all applications.
                releases = await DB.Releases_GetReleasesSlimAsync(this.ApplicationId, "Active").ConfigureAwait(false);
            }

            // Returns before any source is loaded when there are no releases.
            if (releases.Count == 0)
            {
                logger.LogInformation("No releases to refresh.");
                return;
            }

            verboseLogger?.LogInformation($"{releases.Count} releases will be refreshed.");

            IList<IssueSources_Extended> sources;
            if (this.IssueSourceId != null)
            {
                sources = new List<IssueSources_Extended>();
                verboseLogger?.LogDebug($"Issue Source (ID={this.IssueSourceId}) specified, loading single source...");
                var i = await DB.IssueSources_GetIssueSourceAsync(this.IssueSourceId.Value).ConfigureAwait(false);
                // An unknown source id ends the whole run with a warning instead of falling back
                // to all sources.
                if (i == null)
                {
                    logger.LogWarning("Issue source not found.");
                    return;
                }

                sources.Add(i);
            }
            else
            {
                sources = await DB.IssueSources_GetIssueSourcesAsync(null).ConfigureAwait(false);
            }

            // The group chain and the application-to-group lookup are built once and shared by
            // every source. The lookup also supplies each release's group to its variable context.
            var appGroups = new ApplicationGroupChain(await DB.ApplicationGroups_GetApplicationGroupsAsync().ConfigureAwait(false));
            var appGroupLookup = ApplicationCache.GetApplications(true).ToSortedList(a => a.Application_Id, a => a.ApplicationGroup_Id);

            foreach (var issueSourceInfo in sources)
            {
                var sourceScopedLogger = verboseLogger?.CreateChildScope("Issue source '" + issueSourceInfo.IssueSource_Name + "'") ?? logger;

                IList<Releases_Slim> relevantReleases = releases;
                // A source tied to an application keeps only that application's releases. A source
                // tied to a group keeps releases whose application's group descends from it, and
                // an application with no group is checked as group 0. A source with neither keeps
                // every loaded release. Example: for a source with Application_Id 5 and releases
                // from applications 5 and 7, only the application 5 releases remain.
                if (issueSourceInfo.Application_Id != null)
                    relevantReleases = relevantReleases.Where(r => r.Application_Id == issueSourceInfo.Application_Id).ToList();
                else if (issueSourceInfo.ApplicationGroup_Id != null)
                    relevantReleases = relevantReleases.Where(r => appGroups.IsDescendantOfGroup(issueSourceInfo.ApplicationGroup_Id.Value, (int?)appGroupLookup[r.Application_Id] ?? 0)).ToList();

                sourceScopedLogger?.LogDebug($"{relevantReleases.Count} applicable releases found.");
                if (relevantReleases.Count == 0)
                    continue;

                sourceScopedLogger?.LogDebug("Beginning refresh for '" + issueSourceInfo.IssueSource_Name + "'...");
                // Sources are refreshed one at a time, each awaited before the next begins.
                // ProjectId and ReleaseId describe the whole run, not the release being pulled.
                await PullFromIssueSource(
                    new IssueSourceEnumerationContext
                    {
                        ExecutionId = executionId,
                        IssueSourceId = issueSourceInfo.IssueSource_Id,
                        ProjectId = this.ApplicationId,
                        ReleaseId = this.ReleaseId,
                        Log = sourceScopedLogger
                    },
                    issueSourceInfo,
                    relevantReleases,
                    appGroupLookup,
                    sourceScopedLogger
                ).ConfigureAwait(false);

                sourceScopedLogger?.LogInformation("Refresh complete.");
            }
        }

        private static async Task PullFromIssueSource(IIssueSourceEnumerationContext context, IssueSources_Extended sourceData, IList<Releases_Slim> applicableReleases, SortedList<int, int?> appGroupLookup, ILogSink logger)
        {
            var verboseLogger = logger as GeneralExecutionLogScope;

            // Each release has its own try block, so a failure is logged and recorded for that
            // release and the loop moves on to the next one.
            foreach (var release in applicableReleases)
            {
                var releaseScopedLogger = verboseLogger?.CreateChildScope(release.Application_Name + " " + release.Release_Number) ?? logger;

                try
                {
                    // The context is built from the release's application group, application id
                    // and release id, so the source's configured values are evaluated for this
                    // release.
                    var evalContext = new BuildMasterVariableEvaluationContext(
                        new SimpleBuildMasterContext(appGroupLookup[release.Application_Id], release.Application_Id, null, null, null, null, null, null, release.Release_Id, null),
                        null
                    );

                    releaseScopedLogger?.LogDebug("Creating issue source from configuration...");

                    // A new source object is built from its XML configuration for each release, so
                    // property values set for one release do not carry over to the next.
                    var source = Persistence.DeserializeFromPersistedObjectXml<IssueSource>(sourceData.IssueSource_Configuration, true);
                    await PersistentPropertyMapper.SetPropertiesAsync(source, evalContext);

                    releaseScopedLogger?.LogInformation($"Issue source '{source.GetDescription()}' created.");
                    releaseScopedLogger?.LogDebug("Enumerating Issues from source...");

                    var issues = (await source.EnumerateIssuesAsync(context).ConfigureAwait(false)).ToList();
                    releaseScopedLogger?.LogDebug($"{issues.Count} issues loaded from source.");

                    releaseScopedLogger?.LogDebug("Loading issues from BuildMaster...");
                    // Only stored issues with a non-empty external id can match. When several
                    // share an id, the first is kept and the others are left out of the sync.
                    // Example: two stored issues with id "A-1" give one dictionary entry.
                    Dictionary<string, Issues_Extended> bmIssues = (await DB.Issues_GetIssuesAsync(release.Application_Id, release.Release_Id).ConfigureAwait(false))
                        .Where(i => !string.IsNullOrEmpty(i.IssueTracker_IssueId_Text))
                        .GroupBy(i => i.IssueTracker_IssueId_Text)
                        .Select(g => new { Id = g.Key, Issue = g.First() })
                        .ToDictionary(i => i.Id, i => i.Issue);
                    releaseScopedLogger?.LogDebug($"{bmIssues.Count} issues loaded from BuildMaster.");

                    await SyncIssues(issues, bmIssues, release, releaseScopedLogger).ConfigureAwait(false);

                    // A successful pull records the time with a null error, and the catch block
                    // records the same kind of time with the exception message.
                    await DB.IssueSources_UpdateLastPullAsync(context.IssueSourceId, DateTime.UtcNow, null, null).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Errors go to the source-level logger passed in, not to the release's child
                    // scope.
                    LogSink.LogError(logger, "Could not pull issues for source '" + sourceData.IssueSource_Name + "', application '" + release.Application_Name + "' release '" + release.Release_Name + "': " + ex.Message);
                    await DB.IssueSources_UpdateLastPullAsync(context.IssueSourceId, DateTime.UtcNow, null, ex.Message).ConfigureAwait(false);
                }
            }
        }

        private static async Task SyncIssues(IEnumerable<IIssueTrackerIssue> externalIssues, Dictionary<string, Issues_Extended> bmIssues, Releases_Slim release, ILogSink log)
        {
            // The set starts with every stored external id. Each id the source returns is removed,
            // so the ids left over are the ones to delete.
            HashSet<string> issueIdsMissingFromExternalIssueTracker = new HashSet<string>(bmIssues.Keys);

            foreach (var issue in externalIssues)
            {
                try
                {
                    // The id is removed before the update or create runs, so an issue whose sync
                    // throws is still not deleted afterwards.
                    issueIdsMissingFromExternalIssueTracker.Remove(issue.Id);

                    LogSink.LogDebug(log, "Syncing external issue " + issue.Id + "...");
                    var bmIssue = bmIssues.GetValueOrDefault(issue.Id);
                    if (bmIssue != null)
                    {
                        LogSink.LogDebug(log, "Issue found in BuildMaster; updating...");
                        await DB.Issues_UpdateIssueAsync(bmIssue.Application_Id, bmIssue.Issue_Id, release.Release_Id, issue.Type, issue.Title, issue.Description, issue.IsClosed, issue.Status, issue.Url, DateTime.UtcNow).ConfigureAwait(false);
                    }
                    else
                    {
                        LogSink.LogDebug(log, "Issue not found in BuildMaster; creating...");
                        // On create, a null type, title or description is stored as an empty
                        // string, whereas the update call above passes these values unchanged.
                        await DB.Issues_CreateIssueAsync(release.Application_Id, release.Release_Id, issue.Type ?? string.Empty, issue.Title ?? string.Empty, issue.Description ?? string.Empty, issue.IsClosed, null, issue.Submitter, issue.SubmittedDate, issue.Id, issue.Status, DateTime.UtcNow, issue.Url).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one issue is logged and the loop goes on to the next.
                    LogSink.LogError(log, "Unable to synchronize issue: " + ex.Message);
                }
            }

            // Example: with stored ids A, B and C and a source returning B and D, B is updated, D
            // is created, and A and C are deleted here.
            foreach (var issueId in issueIdsMissingFromExternalIssueTracker)
            {
                try
                {
                    var bmIssue = bmIssues.GetValueOrDefault(issueId);
                    if (bmIssue != null)
                    {
                        LogSink.LogDebug(log, "Deleting issue (ID=" + issueId + ") from BuildMaster because it was not found in the external issue tracker...");
                        await DB.Issues_DeleteIssueAsync(bmIssue.Application_Id, bmIssue.Issue_Id).ConfigureAwait(false);
                    }
                    else
                    {
                        LogSink.LogWarning(log, "Attempted to delete issue (ID=" + issueId + "), but issue was not found in BuildMaster.");
                    }
                }
                catch (Exception ex)
                {
                    LogSink.LogError(log, "Unable to delete issue from BuildMaster: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends each message to the process-wide Privobex.Diagnostics.Logger; the parameterless
        /// ExecuteAsync uses it.
        /// </summary>
        private sealed class StaticLogger : ILogSink
        {
            void ILogSink.Log(IMessage m) => Privobex.Diagnostics.Logger.Log(m);
        }

        /// <summary>
        /// Carries the values handed to a source's EnumerateIssuesAsync, including the execution
        /// id, the source id and the per-source log scope.
        /// </summary>
        private sealed class IssueSourceEnumerationContext : IIssueSourceEnumerationContext
        {
            public int? IssueSourceId { get; set; }
            public int? ExecutionId { get; set; }
            public ILogSink Log { get; set; }
            public int? ReleaseId { get; set; }
            public int? ProjectId { get; set; }
        }
    }
}
