using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

namespace Privobex.BuildMaster.Extensibility.IssueTrackerConnections;

/// <summary>
/// An issue tracker provider that enumerates a release's issues itself, filtered by the
/// application's settings.
/// </summary>
public abstract class IssueTrackerConnectionBase : IssueTrackingProviderBase
{
    public abstract IEnumerable<IIssueTrackerIssue> EnumerateIssues(IssueTrackerConnectionContext context);
}
