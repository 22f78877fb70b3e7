namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_CreateOrUpdateReleaseNote through <see cref="DB.Releases_CreateOrUpdateReleaseNote"/>.
/// </summary>
public sealed class Releases_CreateOrUpdateReleaseNote(int? Release_Id, string? Notes_Text, int? Build_Id, int? ReleaseNote_Sequence)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Releases_CreateOrUpdateReleaseNote(Release_Id, Notes_Text, Build_Id, ReleaseNote_Sequence);
    public void ExecuteNonQuery() => DB.Releases_CreateOrUpdateReleaseNote(Release_Id, Notes_Text, Build_Id, ReleaseNote_Sequence);
}
