using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// What BuildModel gives the operations that reject builds and wait on deployments, on the
/// database tests/run sets up.
/// </summary>
public sealed class BuildModelTests
{
    [Fact]
    public async Task RejectedBuildIsReadBackRejectedWithItsNotes()
    {
        var buildId = NewBuild();

        await BuildModel.RejectAsync(new BuildModel(buildId).Build, "broken");

        var build = new BuildModel(buildId).Build;
        Assert.Equal(("Rejected", "broken"), (build.BuildStatus_Name, build.Rejection_Notes));
    }

    [Fact]
    public async Task WaitForExecutionEndsOnlyOnceTheExecutionCompletes()
    {
        var executionId = new DB.Context().Executions_CreateBuildExecution<DeploymentVariableEntry>(NewBuild(), "Build", null, null, [], null, null).Value;

        using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => BuildModel.WaitForExecutionAsync(executionId, cancel.Token));

        var wait = BuildModel.WaitForExecutionAsync(executionId);
        DB.Executions_CompleteExecution(executionId, "S");
        Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(TimeSpan.FromSeconds(10))));
        await wait;
    }

    [Fact]
    public async Task StageWithAnOutstandingApprovalCannotBePromotedUntilItIsReceived()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        var stage = new PipelineStage { Name = "Production", Gate = new PipelineStageGate { UserApprovals = [new UserApproval { Name = "Admin" }], GroupApprovals = [new GroupApproval { Name = "Ops", Count = 2 }] } };
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [stage] }.ToJson());
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], "Release", null, null).Value;

        var before = await new BuildModel(buildId).CanPromoteAsync("Production");
        // an approval is recorded with its requirement's index: the user's 0, then the group's 1
        DB.Promotions_AddApproval(buildId, "Production", 0, "MW", "Admin", null, null);
        DB.Promotions_AddApproval(buildId, "Production", 1, "MW", "ann", null, null);
        var partly = new BuildModel(buildId).GetApprovalStatus(stage);
        DB.Promotions_AddApproval(buildId, "Production", 1, "MW", "bob", null, null);
        var model = new BuildModel(buildId);

        Assert.False(before.Success);
        Assert.Contains("approval", before.FailureReason);
        Assert.Equal((1, 2), (partly.ManualApprovalsReceivedCount, partly.ManualApprovalsRequiredCount));
        Assert.False(partly.AreAllApprovalsReceived);
        Assert.True(model.GetApprovalStatus(stage).AreAllApprovalsReceived);
        Assert.True((await model.CanPromoteAsync("Production")).Success);
        Assert.Equal([1, 2], model.GetManualApprovalStatus(stage).Select(s => s.ApprovalsReceived.Count));
    }

    private static int NewBuild()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        return DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null).Value;
    }
}
