using System.Data;
using System.Text;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older execution log page reads an execution's scoped log as plan actions, on the database
/// tests/run sets up.
/// </summary>
public sealed class ExecutionLogTests
{
    [Fact]
    public void ScopedLogIsReadAsActionsOfTheirGroup()
    {
        var executionId = DB.Executions_CreateManualExecution("ExecutionLogTest", null);
        var group = DB.Executions_CreateLogScope(executionId, Encoding.UTF8.GetBytes("Deploy"), null, null);
        var action = DB.Executions_CreateLogScope(executionId, Encoding.UTF8.GetBytes("Copy files"), group, null);
        DB.Executions_AddLogEntry(executionId, action, 0, Encoding.UTF8.GetBytes("source: /tmp/a"), null);
        DB.Executions_AddLogEntry(executionId, action, 10, Encoding.UTF8.GetBytes("3 files copied"), null);

        var row = Assert.Single(StoredProcs.Builds_GetExecutionLog(executionId, null, null, null, "N", null).ExecuteDataTable().Rows.Cast<DataRow>());
        Assert.Equal(group, row["Original_PlanActionGroup_Id"]);
        Assert.Equal("Deploy", row["ActionGroup_Name"]);
        Assert.Equal(action, row["Original_Action_Sequence"]);
        Assert.Equal("Copy files", row["ExecutionAction_Description"]);
        Assert.Equal("3 files copied", row["LogEntry_Text"]);

        var all = StoredProcs.Builds_GetExecutionLog(executionId, group, null, null, "Y", (int)row["BuildExecution_PlanAction_Id"]).ExecuteDataTable();
        Assert.Equal(["source: /tmp/a", "3 files copied"], all.Rows.Cast<DataRow>().Select(r => (string)r["LogEntry_Text"]));
        Assert.Empty(StoredProcs.BuildExecutionPlanAction_GetVariableValues((int)row["BuildExecution_PlanAction_Id"], "N").Execute());
    }
}
