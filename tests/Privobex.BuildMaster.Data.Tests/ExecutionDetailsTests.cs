using System.Data;
using System.Text;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older execution details page reads an execution's scoped log as plans and their actions, on the
/// database tests/run sets up.
/// </summary>
public sealed class ExecutionDetailsTests
{
    [Fact]
    public void ScopedLogIsReadAsPlansAndActions()
    {
        var executionId = DB.Executions_CreateManualExecution("ExecutionDetailsTest", null);
        var group = DB.Executions_CreateLogScope(executionId, Encoding.UTF8.GetBytes("Deploy"), null, null);
        var copy = DB.Executions_CreateLogScope(executionId, Encoding.UTF8.GetBytes("Copy files"), group, null);
        var start = DB.Executions_CreateLogScope(executionId, Encoding.UTF8.GetBytes("Start service"), group, null);
        DB.Executions_CompleteLogScope(executionId, copy, DateTime.UtcNow, 10);
        DB.Executions_CompleteLogScope(executionId, start, DateTime.UtcNow, 30);

        var set = StoredProcs.Builds_GetExecutionExtended(executionId).ExecuteDataSet("BuildExecutions_Extended", "BuildExecution_Plans_Extended", "BuildExecution_PlanActions_Extended");

        var plan = Assert.Single(set.Tables["BuildExecution_Plans_Extended"].Rows.Cast<DataRow>());
        Assert.Equal("Deploy", plan["ActionGroup_Name"]);
        Assert.Equal("N", plan["AllPlanActions_Succeeded_Indicator"]);
        var actions = set.Tables["BuildExecution_PlanActions_Extended"].Select("Original_PlanActionGroup_Id = " + plan["Original_PlanActionGroup_Id"]);
        Assert.Equal(["Copy files: Succeeded", "Start service: Failed"], actions.Select(r => r["ExecutionAction_Description"] + ": " + r["ExecutionStatus_Name"]));
    }
}
