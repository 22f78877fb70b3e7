namespace Privobex.BuildMaster.Artifacts;

/// <summary>
/// An artifact named by its build (application, release and build number), the deployable it is
/// for (null for all) and its name.
/// </summary>
public sealed class ArtifactIdentifier(int applicationId, string releaseNumber, string buildNumber, int? deployableId, string artifactName)
{
    public int ApplicationId { get; } = applicationId;
    public string ReleaseNumber { get; } = releaseNumber;
    public string BuildNumber { get; } = buildNumber;
    public int? DeployableId { get; } = deployableId;
    public string ArtifactName { get; } = artifactName;
}
