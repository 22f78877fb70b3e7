// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.PromotionRequirements;

/// <summary>The build and the environments of a promotion being checked.</summary>
public sealed class PromotionContext
{
    public PromotionContext(int applicationId, string releaseNumber, string buildNumber, int? sourceEnvironmentId, int? targetEnvironmentId, int? releaseId = null)
    {
        this.ReleaseId = releaseId;
        this.ApplicationId = applicationId;
        this.ReleaseNumber = releaseNumber;
        this.BuildNumber = buildNumber;
        this.SourceEnvironmentId = sourceEnvironmentId;
        this.TargetEnvironmentId = targetEnvironmentId;
    }

    public int ApplicationId { get; }
    public string ReleaseNumber { get; }
    /// <summary>The release's id, where the caller gave it.</summary>
    public int? ReleaseId { get; }
    public string BuildNumber { get; }
    public int? SourceEnvironmentId { get; }
    public int? TargetEnvironmentId { get; }
    public int? EnvironmentId => this.TargetEnvironmentId;
}
