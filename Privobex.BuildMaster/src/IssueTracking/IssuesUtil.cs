/*
 * Synchronizes one external issue tracker project into BuildMaster's issues, and also maps tracker
 * projects or credential types to their registered tracker service and a service name to an icon
 * path. The public PullIssuesAsync unwraps a stored secure resource, runs the private pull, then
 * saves the project back so its updated LastSync and LastSyncError values are kept. The private
 * pull builds a query filter from the context, fetches every external issue, and loads the
 * BuildMaster issues for the context's application and release, keyed by tracker issue ID. It then
 * updates the matches, creates the missing ones and deletes local issues the tracker no longer
 * returns; errors on single issues are logged and skipped.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.IssueTrackers;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.BuildMaster.IssueTracking;

public static class IssuesUtil
{
    /// <summary>
    /// Bundles the evaluated query filter with the context's environment and application IDs, and
    /// is handed to EnumerateIssuesAsync as its enumeration context.
    /// </summary>
    private sealed record IssuesEnumerationContext(IssuesQueryFilter Filter, int? EnvironmentId, int? ApplicationId) : IIssuesEnumerationContext
    {
    }

    /// <summary>
    /// Matches a service on either its credential type or its project type, taking the first match
    /// in the order the extensions manager returns them; null when none matches.
    /// </summary>
    public static IssueTrackerService? GetServiceFromType(Type credentialOrResourceType) => 
        ExtensionsManager.GetIssueTrackerServices().FirstOrDefault(
            s => s.CredentialType == credentialOrResourceType || s.ProjectType == credentialOrResourceType
        );

    /// <summary>
    /// Example: Namespace "org" and ProjectName "app" give "org/app"; a null or empty Namespace
    /// gives "/app", which the trim turns into "app".
    /// </summary>
    public static string FullProjectName(this IssueTrackerProject project)
        => (project.Namespace + "/" + project.ProjectName).TrimStart('/');

    public static IssueTrackerService GetService(this IssueTrackerProject project)
        => GetServiceFromType(project.GetType()) ?? throw new InvalidOperationException($"{project.GetType()} does not have an associated {nameof(IssueTrackerService)}");

    public static IssueTrackerService GetService(this IVersionFieldProvider project)
        => GetServiceFromType(project.GetType()) ?? throw new InvalidOperationException($"{project.GetType()} does not have an associated {nameof(IssueTrackerService)}");

    public static string GetIconUrl(this IssueTrackerService service) => GetIconUrl(service.ServiceName);

    /// <summary>
    /// The match on the service name is exact and case-sensitive; any other name falls back to the
    /// generic tracker icon.
    /// </summary>
    public static string GetIconUrl(string serviceName) => serviceName switch
    {
        "Azure DevOps" => "/resources/ci/azure-devops_logo.svg",
        "GitHub" => "/resources/ci/github-logo.png",
        "GitLab" => "/resources/ci/gitlab-logo.svg",
        "BitBucket" => "/resources/ci/bitbucket-logo.svg",
        "YouTrack" => "/resources/ci/youtrack.svg",
        "Jira" => "/resources/ci/jira.svg",
        _ => "/resources/ci/issue-tracker.svg"
    };

    public static async Task<int> PullIssuesAsync(SecureResources projectInfo, IBuildMasterContext context, CancellationToken cancellationToken = default)
    {
        if (projectInfo.Resource is not IssueTrackerProject project)
            throw new ArgumentException($"{projectInfo.SecureResource_Name} (ID={projectInfo.SecureResource_Id}) is not a {nameof(IssueTrackerProject)}", nameof(projectInfo));

        var count = await PullIssuesAsync(project, context, cancellationToken).ConfigureAwait(false);

        // Runs after both success and failure of the pull, because the private method records
        // LastSync and LastSyncError on both paths. Passing the existing resource ID makes this
        // update the stored record.
        DB.SecureResources_CreateOrUpdateSecureResource(
            projectInfo.SecureResource_Name,
            projectInfo.SecureResource_Description,
            projectInfo.Application_Id,
            projectInfo.ResourceType_Code,
            Persistence.SerializeToPersistedObjectXml(project),
            projectInfo.Credential_Name,
            projectInfo.SecureResource_Id
        );

        return count;
    }

    private static async Task<int> PullIssuesAsync(IssueTrackerProject project, IBuildMasterContext context, CancellationToken cancellationToken = default)
    {

        project.LogDebug("Pulling issues from " + project.FullProjectName() + "...");

        IList<IssueTrackerIssue> externalIssues;
        try
        {
            var filter = new IssuesEnumerationContext(
                await project.CreateQueryFilterAsync(new BuildMasterVariableEvaluationContext(context)).ConfigureAwait(false), 
                context.EnvironmentId, 
                context.ApplicationId
            );

            // The whole sequence is materialized so that the count can be logged and returned, and
            // so the list can be iterated during the upsert loop.
            externalIssues = await project.EnumerateIssuesAsync(filter, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);

            project.LastSync = DateTime.UtcNow;
            project.LastSyncError = null;
        }
        catch (Exception ex)
        {
            // Returning here, before local issues are loaded, means a failed fetch neither updates
            // nor deletes any BuildMaster issue.
            project.LogError("An error occurred while pulling issues from " + project.FullProjectName() + ": " + ex.Message);
            project.LastSync = DateTime.UtcNow;
            project.LastSyncError = ex.Message;
            return 0;
        }

        project.LogDebug($"{externalIssues.Count} issues loaded.");
        // load all Issues_Extended objects from BM API that have IssueIDs present (to compare against the external issue tracker)
        project.LogDebug("Loading issues from BuildMaster...");
        // Issues without a tracker ID are left out, so this sync never updates or deletes them.
        // When several local issues share a tracker ID, only the first is kept in the dictionary,
        // and the others are left untouched.
        var bmIssues =
            (await DB.Issues_GetIssuesAsync(context.ApplicationId, context.ReleaseId).ConfigureAwait(false))
            .Where(i => !string.IsNullOrEmpty(i.IssueTracker_IssueId_Text))
            .GroupBy(i => i.IssueTracker_IssueId_Text!)
            .Select(g => new { Id = g.Key, Issue = g.First() })
            .ToDictionary(i => i.Id, i => i.Issue);
        project.LogDebug($"{bmIssues.Count} issues loaded from BuildMaster.");

        // Starts with every local tracker ID, and the loop removes each ID the tracker returned.
        // Example: local {A, B, C} and external {B, D} update B, create D, then delete A and C.
        var issueIdsMissingFromExternalIssueTracker = bmIssues.Keys.ToHashSet();

        // upsert the issues we got from queries
        foreach (var issue in externalIssues)
        {
            try
            {
                // The ID is removed before any database call, so an issue whose update fails is
                // still kept out of the delete pass.
                issueIdsMissingFromExternalIssueTracker.Remove(issue.Id);
                project.LogDebug("Syncing external issue " + issue.Id + "...");
                var bmIssue = bmIssues.GetValueOrDefault(issue.Id);
                if (bmIssue != null)
                {
                    project.LogDebug("Issue found in BuildMaster; updating...");
                    // The existing issue keeps its own application and release IDs rather than
                    // those of the context.
                    await DB.Issues_UpdateIssueAsync(
                        bmIssue.Application_Id,
                        bmIssue.Issue_Id,
                        bmIssue.Release_Id,
                        issue.Type,
                        issue.Title,
                        issue.Description,
                        issue.IsClosed,
                        issue.Status,
                        issue.Url,
                        DateTime.UtcNow).ConfigureAwait(false);

                    continue;
                }

                // no existing Issue in BM API, so create it
                project.LogDebug("Issue not found in BuildMaster; creating...");
                // On create, a null type, title or description is stored as an empty string, while
                // the update call above passes them through unchanged.
                await DB.Issues_CreateIssueAsync(
                    ApplicationId: context.ApplicationId,
                    ReleaseId: context.ReleaseId,
                    IssueType: issue.Type ?? string.Empty, 
                    IssueTitle: issue.Title ?? string.Empty,
                    IssueDescription: issue.Description ?? string.Empty,
                    IsClosed: issue.IsClosed,
                    CloseReason: null,
                    Submitter: issue.Submitter,
                    SubmittedDate: issue.SubmittedDate,
                    IssueTrackerIssueId: issue.Id,
                    Status: issue.Status,
                    LastUpdateTimestamp: DateTime.UtcNow,
                    Url: issue.Url
                ).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                project.LogError("Unable to synchronize issue: " + ex.Message);
            }
        }

        // delete any remaining Issues
        foreach (var issueIdToDelete in issueIdsMissingFromExternalIssueTracker)
        {
            try
            {
                var bmIssue = bmIssues.GetValueOrDefault(issueIdToDelete);
                if (bmIssue != null)
                {
                    project.LogDebug("Deleting issue (ID=" + issueIdToDelete + ") from BuildMaster because it was not found in the external issue tracker...");
                    await DB.Issues_DeleteIssueAsync(bmIssue.Application_Id, bmIssue.Issue_Id).ConfigureAwait(false);
                    continue;
                }

                project.LogWarning("Attempted to delete issue (ID=" + issueIdToDelete + "), but issue was not found in BuildMaster.");
            }
            catch (Exception ex)
            {
                project.LogError("Unable to delete issue from BuildMaster: " + ex.Message);
            }
        }

        // This is the number of issues fetched from the tracker, not the number written
        // successfully; failures in the loops above are only logged.
        return externalIssues.Count;
    }
}
