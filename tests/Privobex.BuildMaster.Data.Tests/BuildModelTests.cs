using System.Data;
using Microsoft.Data.SqlClient.Server;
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

    /// <summary>The pipeline's "Set Build as Deployed" listener (run after its last stage) marks the build and its release deployed.</summary>
    [Fact]
    public async Task DeployReleaseListenerMarksTheBuildAndItsReleaseDeployed()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", null, null);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null).Value;

        await new Pipelines.Events.DeployReleaseEventListener().EventOccurredAsync(new Pipelines.Events.PipelineEventInfo(Pipelines.Events.PipelineEvent.AfterPipelineCompletion, new DB.Context(), new BuildModel(buildId).Build));

        var build = new BuildModel(buildId).Build;
        Assert.Equal(("Deployed", "Deployed"), (build.BuildStatus_Name, build.ReleaseStatus_Name));
    }

    [Fact]
    public void TestGroupResultsCountTheTestsThatPassedByTheirCode()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null).Value;
        var executionId = new DB.Context().Executions_CreateBuildExecution<DeploymentVariableEntry>(buildId, "Build", null, null, [], null, null).Value;
        DB.BuildTestResults_RecordTestResults(executionId, new[] { new TestResult("unit", "a", Domains.TestStatusCodes.Passed), new TestResult("unit", "b", Domains.TestStatusCodes.Failed), new TestResult("unit", "c", Domains.TestStatusCodes.Inconclusive) });

        var forApplication = Assert.Single(DB.BuildTestResults_GetTestGroupResultsForApplication(appId));
        var forBuild = Assert.Single(new BuildModel(buildId).TestGroupResults);
        Assert.Equal((executionId, "unit", 3, 1), (forApplication.Execution_Id, forApplication.Group_Name, forApplication.Total_Tests, forApplication.Passed_Tests));
        Assert.Equal((3, 1), (forBuild.Total_Tests, forBuild.Passed_Tests));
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

    [Fact]
    public async Task StageWhoseDeploymentWindowsAreClosedCannotBePromoted()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        var tomorrow = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(DateTime.Now.AddDays(1).DayOfWeek);
        var stage = new PipelineStage { Name = "Production", Gate = new PipelineStageGate { DeploymentWindows = [new DeploymentWindow { Days = [tomorrow], StartTime = "00:00:00", EndTime = "23:59:59" }] } };
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [stage] }.ToJson());
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], "Release", null, null).Value;

        var result = await new BuildModel(buildId).CanPromoteAsync("Production");

        Assert.False(result.Success);
        Assert.Contains("deployment window", result.FailureReason);
    }

    [Fact]
    public async Task StageWithAnUnmetAutomatedCheckCannotBePromoted()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        var stage = new PipelineStage { Name = "Production", Gate = new PipelineStageGate { AutomatedChecks = new AutomatedChecks { Issues = new Issues { Closed = true } } } };
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [stage] }.ToJson());
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        DB.Issues_CreateIssue(appId, releaseId, "Bug", "open", "", false);
        DB.Issues_CreateIssue(appId, releaseId, "Bug", "done", "", true);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, null, [], "Release", null, null).Value;

        var result = await new BuildModel(buildId).CanPromoteAsync("Production");

        Assert.False(result.Success);
        Assert.Equal("1 of 2 issues not closed", result.FailureReason);
    }

    /// <summary>A stage's default (no several active builds) rejects the release's build already in it when another enters.</summary>
    [Fact]
    public async Task BuildEnteringAStageRejectsTheReleasesEarlierBuildInIt()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Integration" }, new PipelineStage { Name = "Production", AllowMultipleActiveBuilds = true }] }.ToJson());
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        var builds = Enumerable.Range(0, 4).Select(_ => DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, null, [], "Release", null, null).Value).ToList();

        foreach (var (buildId, stage) in builds.Zip(["Integration", "Integration", "Production", "Production"], (b, s) => (b, s)))
            await new BuildModel(buildId).PromoteBuildAsync(stage);

        Assert.Equal(["Rejected", "Active", "Active", "Active"], builds.Select(b => new BuildModel(b).Build.BuildStatus_Name));
    }

    private static int NewBuild()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        return DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null).Value;
    }

    private sealed record TestResult(string Group_Name, string Test_Name, string TestStatus_Code) : IUnitTestResultEntry
    {
        public DateTime? TestStarted_Date => null;
        public DateTime? TestEnded_Date => null;

        public SqlDataRecord ToSqlDataRecord()
        {
            var record = new SqlDataRecord(new SqlMetaData("Group_Name", SqlDbType.VarChar, 100), new SqlMetaData("Test_Name", SqlDbType.VarChar, 100), new SqlMetaData("TestStatus_Code", SqlDbType.VarChar, 1));
            record.SetValues(this.Group_Name, this.Test_Name, this.TestStatus_Code);
            return record;
        }
    }
}
