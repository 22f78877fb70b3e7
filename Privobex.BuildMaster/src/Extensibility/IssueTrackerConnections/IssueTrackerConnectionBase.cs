using Privobex.BuildMaster.Extensibility.Providers.IssueTracking;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Extensibility.IssueTrackerConnections;

/// <summary>
/// An issue tracker provider that enumerates a release's issues itself, filtered by the
/// application's settings.
/// </summary>
public abstract class IssueTrackerConnectionBase : IssueTrackingProviderBase
{
    public abstract IEnumerable<IIssueTrackerIssue> EnumerateIssues(IssueTrackerConnectionContext context);

    /// <summary>The settings an application starts with before any are saved for it.</summary>
    public abstract IssueTrackerApplicationConfigurationBase GetDefaultApplicationConfiguration(int applicationId);

    /// <summary>The connection in words, shown on the application's issue tracking page.</summary>
    public abstract RichDescription GetDescription();
}
