namespace Privobex.BuildMaster.Extensibility.IssueTrackerConnections;

/// <summary>
/// What a connection enumerates issues for: the application (and its group), the release, and the
/// application's filter settings (null when it has none).
/// </summary>
public sealed class IssueTrackerConnectionContext
{
    public IssueTrackerConnectionContext(int? applicationGroupId, int? applicationId, string releaseNumber, IssueTrackerApplicationConfigurationBase applicationConfiguration)
    {
        this.ApplicationGroupId = applicationGroupId;
        this.ApplicationId = applicationId;
        this.ReleaseNumber = releaseNumber;
        this.ApplicationConfiguration = applicationConfiguration;
    }

    public int? ApplicationGroupId { get; }
    public int? ApplicationId { get; }
    public string ReleaseNumber { get; }
    public IssueTrackerApplicationConfigurationBase ApplicationConfiguration { get; }
}
