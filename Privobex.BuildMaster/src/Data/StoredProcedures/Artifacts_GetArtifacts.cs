namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Artifacts_GetArtifacts through <see cref="DB.Artifacts_GetArtifacts"/>.
/// </summary>
public sealed class Artifacts_GetArtifacts(int? Application_Id, string Release_Number, string Build_Number, int? Artifact_Count)
{
    public IList<Tables.BuildArtifacts_Extended> Execute() => DB.Artifacts_GetArtifacts(Application_Id, Release_Number, Build_Number, Artifact_Count);
}
