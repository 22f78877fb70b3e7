namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs DatabaseChangeScripts_DeleteChangeScript through <see cref="DB.DatabaseChangeScripts_DeleteChangeScript"/>.
/// </summary>
public sealed class DatabaseChangeScripts_DeleteChangeScript(int? Script_Id)
{
    public void Execute() => DB.DatabaseChangeScripts_DeleteChangeScript(Script_Id);
    public void ExecuteNonQuery() => DB.DatabaseChangeScripts_DeleteChangeScript(Script_Id);
}
