using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_GetReleaseNote through <see cref="DB.Context"/> for the older callers, which name the
/// release by its application and number rather than its id.
/// </summary>
public sealed class Releases_GetReleaseNote(int? Application_Id, string Release_Number, int? ReleaseNote_Sequence)
{
    public Tables.ReleaseNotes_Extended Execute()
    {
        var release = DB.Releases_GetRelease(Application_Id, Release_Number).Releases_Extended.FirstOrDefault();
        return release == null ? null : DB.Context.Default.Releases_GetReleaseNote(release.Release_Id, ReleaseNote_Sequence);
    }
    public DataRow ExecuteDataRow()
    {
        var note = this.Execute();
        return ResultForms.Row(note != null ? [note] : Array.Empty<Tables.ReleaseNotes_Extended>());
    }
}
