namespace Privobex.BuildMaster.Data;

/// <summary>
/// Which builds of a release a listing takes: the stored build status code they have.
/// </summary>
public static class ReleaseCreationType
{
    public const string Active = Domains.BuildStatus.Active;
}
