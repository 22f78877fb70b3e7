namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Applications_PurgeApplicationData through <see cref="DB.Applications_PurgeApplicationData"/>.
/// </summary>
public sealed class Applications_PurgeApplicationData(int? Application_Id)
{
    public void Execute() => DB.Applications_PurgeApplicationData(Application_Id);
    public void ExecuteNonQuery() => DB.Applications_PurgeApplicationData(Application_Id);
}
