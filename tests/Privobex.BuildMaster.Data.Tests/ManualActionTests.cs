using Privobex.BuildMaster.Data.TableTypes;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The older "My Tasks" page's manual actions: listed for their user and completed from the list.</summary>
public sealed class ManualActionTests
{
    [Fact]
    public void ManualActionListedForItsGroupIsCompletedByItsId()
    {
        var appId = DB.Applications_CreateApplication("ma-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null).Value;
        var executionId = new DB.Context().Executions_CreateBuildExecution<DeploymentVariableEntry>(buildId, "Build", null, null, [], null, null).Value;
        var sequence = new DB.Context().Executions_CreateOrUpdateManualAction(executionId, null, "Operators", "Check the load balancer");

        var rows = StoredProcs.Executions_GetManualActionsInProgressForUser("someone", "Developers,Operators").ExecuteDataTable().Rows.Cast<System.Data.DataRow>()
            .Where(r => (int)r["Execution_Id"] == executionId).ToList();
        Assert.Equal("Check the load balancer", Assert.Single(rows)["Task_Name"]);
        Assert.Empty(StoredProcs.Executions_GetManualActionsInProgressForUser("someone", "Developers").ExecuteDataTable().Rows.Cast<System.Data.DataRow>()
            .Where(r => (int)r["Execution_Id"] == executionId));

        var manualActionId = (int)rows[0]["BuildExecution_PlanAction_Id"];
        StoredProcs.Executions_CompleteManualAction(manualActionId, "outsider", "Developers").Execute();
        Assert.Null(DB.Executions_IsManualActionComplete(executionId, sequence));
        StoredProcs.Executions_CompleteManualAction(manualActionId, "someone", "Developers,Operators").Execute();
        Assert.Equal("someone", DB.Executions_IsManualActionComplete(executionId, sequence));
    }
}
