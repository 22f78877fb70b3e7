using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs DatabaseChangeScripts_LogExecution by name: records the result of a change script run
/// against a database provider, as a completed execution unless an execution is given.
/// </summary>
public sealed class DatabaseChangeScripts_LogExecution(int? Script_Id, string Success_Indicator, string Log_Text, int? Execution_Id, int? DatabaseConnection_Id, int? ScriptExecution_Id)
    : StoredProcedure("DatabaseChangeScripts_LogExecution", Arg.Int("@Script_Id", Script_Id), Arg.YN("@Success_Indicator", Success_Indicator), Arg.Text("@Log_Text", Log_Text),
        Arg.Int("@Execution_Id", Execution_Id), Arg.Int("@DatabaseConnection_Id", DatabaseConnection_Id), Arg.Int("@ScriptExecution_Id", ScriptExecution_Id, ParameterDirection.InputOutput))
{
    /// <summary>
    /// The id of the execution the result is recorded under, once executed.
    /// </summary>
    public int? ScriptExecution_Id => this.Output<int?>("@ScriptExecution_Id");
}
