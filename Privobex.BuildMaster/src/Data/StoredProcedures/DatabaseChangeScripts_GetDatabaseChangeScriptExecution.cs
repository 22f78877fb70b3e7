using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of a change script execution's row: runs DatabaseChangeScripts_GetExecution through
/// <see cref="DB.DatabaseChangeScripts_GetExecution"/>.
/// </summary>
public sealed class DatabaseChangeScripts_GetDatabaseChangeScriptExecution(int? ScriptExecution_Id)
{
    public Tables.DatabaseChangeScriptExecutions_Extended Execute() => DB.DatabaseChangeScripts_GetExecution(ScriptExecution_Id);
    public DataRow ExecuteDataRow()
    {
        var row = this.Execute();
        return ResultForms.Row(row != null ? [row] : Array.Empty<Tables.DatabaseChangeScriptExecutions_Extended>());
    }
}
