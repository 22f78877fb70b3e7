using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_GetReleases through <see cref="DB.Releases_GetReleases"/>.
/// </summary>
public sealed class Releases_GetReleases(int? Application_Id, string? ReleaseStatus_Name, string? Pipeline_Name, int? Release_Count)
{
    public IList<Tables.Releases_Extended> Execute() => DB.Releases_GetReleases(Application_Id, ReleaseStatus_Name, Pipeline_Name, Release_Count);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
