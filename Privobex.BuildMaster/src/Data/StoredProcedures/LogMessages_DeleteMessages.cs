namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs LogMessages_DeleteMessages through <see cref="DB.LogMessages_DeleteMessages"/>.
/// </summary>
public sealed class LogMessages_DeleteMessages(int? LogMessage_Id, string Category_Name)
{
    public void Execute() => DB.LogMessages_DeleteMessages(LogMessage_Id, Category_Name);
    public void ExecuteNonQuery() => DB.LogMessages_DeleteMessages(LogMessage_Id, Category_Name);
}
