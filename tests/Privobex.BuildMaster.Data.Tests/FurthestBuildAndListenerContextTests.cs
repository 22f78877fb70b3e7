using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners.General;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The release's furthest build as builds are promoted through its pipeline (BuildModel.PromoteBuild, as the
/// promote page and the API call it), read by the release lists; and the release and build an event listener's
/// execution runs in when its occurrence names an execution or an approval, on the database tests/run sets up.
/// </summary>
public sealed class FurthestBuildAndListenerContextTests
{
    [Fact]
    public async Task ReleaseListShowsTheBuildFurthestAlongThePipeline()
    {
        var (appId, builds) = NewRelease(2);

        foreach (var stage in new[] { "Integration", "Testing", "Production" })
            await new BuildModel(builds[1]).PromoteBuildAsync(stage);

        var release = Assert.Single(DB.Releases_GetReleases(appId));
        Assert.Equal(("2", "Production"), (release.Furthest_Build_Number, release.Furthest_PipelineStage_Name));
    }

    [Fact]
    public async Task BuildPromotedToAnEarlierStageLeavesTheFurthestBuild()
    {
        var (appId, builds) = NewRelease(2);
        await new BuildModel(builds[1]).PromoteBuildAsync("Testing");

        await new BuildModel(builds[0]).PromoteBuildAsync("Integration");

        var release = Assert.Single(DB.Releases_GetReleases(appId));
        Assert.Equal(("2", "Testing"), (release.Furthest_Build_Number, release.Furthest_PipelineStage_Name));
    }

    [Fact]
    public async Task LaterBuildReachingTheFurthestStageBecomesTheFurthest()
    {
        var (appId, builds) = NewRelease(2);
        await new BuildModel(builds[0]).PromoteBuildAsync("Testing");

        await new BuildModel(builds[1]).PromoteBuildAsync("Testing");

        Assert.Equal("2", Assert.Single(DB.Releases_GetReleases(appId)).Furthest_Build_Number);
    }

    /// <summary>Execution Completed names the deployment target's execution; the listener's plan runs in that execution's release and build.</summary>
    [Fact]
    public async Task ListenerOnExecutionCompletedRunsInTheExecutionsReleaseAndBuild()
    {
        var (appId, builds) = NewRelease(1);
        var targetId = DB.Builds_InitiateBuildExecution(await new BuildModel(builds[0]).PromoteBuildAsync("Integration"), "Deploy", null, null, 0, null);
        DB.Events_RaiseEvent(ExecutionCompleteEvent.EventCode, appId, targetId);
        var occurrence = DB.Events_GetEventOccurrences(appId, null, null).First(o => o.Event_Code == ExecutionCompleteEvent.EventCode);

        var listener = new OtterScriptEventListener { EventCodes = [ExecutionCompleteEvent.EventCode], PlanText = $"Log-Information \"$BuildNumber of [{appId}]\";" };
        await listener.EventOccurredAsync(BuildMasterEventFactory.CreateEventWithDetails(occurrence.Event_Code, appId,
            new Dictionary<string, object> { ["Execution_Id"] = targetId.ToString() }, occurrence.EventOccurence_Id));

        var execution = DB.Executions_GetExecutions(100, null, null).First(x => x.PlanText_Bytes != null && PrivobexLib.UTF8Encoding.GetString(x.PlanText_Bytes).Contains($"of [{appId}]"));
        var context = DB.Executions_GetEventListenerExecution(execution.Execution_Id);
        Assert.Equal((appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, builds[0]), (context.Application_Id, context.Release_Id, context.Build_Id));
    }

    /// <summary>Build Approval Added names the approval only; the listener's plan runs in the approved build's release and build.</summary>
    [Fact]
    public async Task ListenerOnApprovalAddedRunsInTheApprovedBuildsReleaseAndBuild()
    {
        var (appId, builds) = NewRelease(2);
        var approvalId = DB.Promotions_AddApproval(builds[1], "Production", 0, "MW", "Admin", null, null);
        var occurrence = DB.Events_GetEventOccurrences(appId, null, null).First(o => o.Event_Code == BuildApprovalAddedEvent.EventCode);

        await new OtterScriptEventListener { PlanText = $"Log-Information \"approved in [{appId}]\";" }.EventOccurredAsync(BuildMasterEventFactory.CreateEventWithDetails(
            occurrence.Event_Code, appId, new Dictionary<string, object> { ["Approval_Id"] = approvalId }, occurrence.EventOccurence_Id));

        var execution = DB.Executions_GetExecutions(100, null, null).First(x => x.PlanText_Bytes != null && PrivobexLib.UTF8Encoding.GetString(x.PlanText_Bytes).Contains($"in [{appId}]"));
        var context = DB.Executions_GetEventListenerExecution(execution.Execution_Id);
        Assert.Equal((DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, builds[1]), (context.Release_Id, context.Build_Id));
    }

    private static (int ApplicationId, List<int> BuildIds) NewRelease(int buildCount)
    {
        var appId = DB.Applications_CreateApplication("fb-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline
        {
            Name = "Release",
            Stages = [new PipelineStage { Name = "Integration" }, new PipelineStage { Name = "Testing" }, new PipelineStage { Name = "Production" }]
        }.ToJson());
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        return (appId, Enumerable.Range(0, buildCount).Select(_ => DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, null, [], "Release", null, null).Value).ToList());
    }
}
