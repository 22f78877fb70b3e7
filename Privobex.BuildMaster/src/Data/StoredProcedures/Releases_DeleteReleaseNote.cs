namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_DeleteReleaseNote through <see cref="DB.Releases_DeleteReleaseNote"/>.
/// </summary>
public sealed class Releases_DeleteReleaseNote(int? Release_Id, int? ReleaseNote_Sequence)
{
    public void Execute() => DB.Releases_DeleteReleaseNote(Release_Id, ReleaseNote_Sequence);
    public void ExecuteNonQuery() => DB.Releases_DeleteReleaseNote(Release_Id, ReleaseNote_Sequence);
}
