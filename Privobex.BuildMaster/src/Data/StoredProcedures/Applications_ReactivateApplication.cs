namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Applications_ReactivateApplication through <see cref="DB.Applications_ReactivateApplication"/>.
/// </summary>
public sealed class Applications_ReactivateApplication(int? Application_Id)
{
    public void Execute() => DB.Applications_ReactivateApplication(Application_Id);
    public void ExecuteNonQuery() => DB.Applications_ReactivateApplication(Application_Id);
}
