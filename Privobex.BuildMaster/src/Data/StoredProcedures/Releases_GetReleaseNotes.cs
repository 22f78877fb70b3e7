using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_GetReleaseNotes through <see cref="DB.Releases_GetReleaseNotes"/>.
/// </summary>
public sealed class Releases_GetReleaseNotes(int? Release_Id, int? Build_Id)
{
    public IList<Tables.ReleaseNotes_Extended> Execute() => DB.Releases_GetReleaseNotes(Release_Id, Build_Id);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
