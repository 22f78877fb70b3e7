namespace Privobex.BuildMaster.Data.StoredProcedures;

public sealed class Releases_GetReleasesSlim(int? Application_Id, string ReleaseStatus_Name, int? Release_Count)
{
    public IEnumerable<Tables.Releases_Slim> Execute() => DB.Context.Default.Releases_GetReleasesSlim(Application_Id, ReleaseStatus_Name, Release_Count);
    public IEnumerable<Tables.Releases_Slim> Enumerate() => this.Execute();
}
