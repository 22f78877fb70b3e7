namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_UnCancelRelease through <see cref="DB.Releases_UnCancelRelease"/>.
/// </summary>
public sealed class Releases_UnCancelRelease(int? Application_Id, string? Release_Number)
{
    public void Execute() => DB.Releases_UnCancelRelease(Application_Id, Release_Number);
    public void ExecuteNonQuery() => DB.Releases_UnCancelRelease(Application_Id, Release_Number);
}
