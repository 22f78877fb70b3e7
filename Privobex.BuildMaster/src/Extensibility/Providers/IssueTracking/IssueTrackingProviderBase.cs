namespace Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

/// <summary>
/// A provider for an issue tracker.
/// </summary>
public abstract class IssueTrackingProviderBase : ProviderBase
{
    /// <summary>The release's issues in the tracker.</summary>
    public abstract IEnumerable<IssueTrackerIssue> GetIssues(string releaseNumber);
    public abstract bool IsIssueClosed(IssueTrackerIssue issue);
    public abstract string GetIssueUrl(IssueTrackerIssue issue);
}
