using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older call for an execution with its plans and plan actions: the execution's row (through
/// <see cref="DB.Builds_GetBuildExecution"/>), then Builds_GetExecutionPlans and Builds_GetExecutionPlanActions.
/// </summary>
public sealed class Builds_GetExecutionExtended(int? Execution_Id)
{
    /// <summary>The three result sets, named in order by <paramref name="tableNames"/>.</summary>
    public DataSet ExecuteDataSet(params string[] tableNames)
    {
        var execution = new Builds_GetExecution(Execution_Id).ExecuteDataRow();
        DataTable[] tables =
        [
            execution != null ? execution.Table : new DataTable(),
            new StoredProcedure("Builds_GetExecutionPlans", Arg.Int("@Execution_Id", Execution_Id)).ExecuteDataTable(),
            new StoredProcedure("Builds_GetExecutionPlanActions", Arg.Int("@Execution_Id", Execution_Id)).ExecuteDataTable()
        ];
        var set = new DataSet();
        for (int i = 0; i < tables.Length; i++)
        {
            tables[i].TableName = i < tableNames.Length ? tableNames[i] : "Table" + (i == 0 ? "" : i.ToString());
            set.Tables.Add(tables[i]);
        }
        return set;
    }
}
