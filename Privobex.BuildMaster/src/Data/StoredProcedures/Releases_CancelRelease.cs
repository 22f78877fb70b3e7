namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Releases_CancelRelease through <see cref="DB.Releases_CancelRelease"/>.
/// </summary>
public sealed class Releases_CancelRelease(int? Application_Id, string? Release_Number, string? CancelledReason_Text)
{
    public void Execute() => DB.Releases_CancelRelease(Application_Id, Release_Number, CancelledReason_Text);
    public void ExecuteNonQuery() => DB.Releases_CancelRelease(Application_Id, Release_Number, CancelledReason_Text);
}
