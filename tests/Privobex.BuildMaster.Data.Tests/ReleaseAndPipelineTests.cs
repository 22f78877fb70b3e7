using System.Text;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Data;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// Releases as the program creates them (API.Releases) for an application whose pipeline is kept
/// in its raft, read back through ReleaseModel, on the database tests/run sets up.
/// </summary>
public sealed class ReleaseAndPipelineTests
{
    [Fact]
    public void ReleaseIsCreatedWithItsPipelineAndVariables()
    {
        var appId = NewApplication("rel", new Pipeline
        {
            Name = "Release",
            Stages = [new PipelineStage { Name = "Integration" }, new PipelineStage { Name = "Testing" }, new PipelineStage { Name = "Production" }]
        });

        var number = API.Releases.CreateRelease(appId, "Release", "1.0", " First ", new Dictionary<string, string?> { ["$Owner"] = "ops" });

        var release = new ReleaseModel(DB.Releases_GetReleaseSlim(appId, number));
        Assert.Equal("1.0", number);
        Assert.Equal("First", release.ReleaseExtended.Release_Name);
        Assert.Equal("Release", release.ReleaseExtended.Pipeline_Name);
        Assert.Equal(["Integration", "Testing", "Production"], release.Pipeline.Stages.Select(s => s.Name));
        Assert.Equal("Owner", Assert.Single(release.Variables).Variable_Name);

        // The release variable is what $Owner means in the release's scope, and only there.
        DB.Variables_CreateOrUpdateVariable("Owner", "S", Encoding.UTF8.GetBytes("nobody"), Application_Id: appId);
        Assert.Equal("ops", Evaluate("$Owner", new SimpleBuildMasterContext(applicationId: appId, releaseId: release.ReleaseId)));
        Assert.Equal("nobody", Evaluate("$Owner", new SimpleBuildMasterContext(applicationId: appId)));
    }

    [Fact]
    public void NextReleaseIsNumberedAfterTheLatestAndDatedByThePipelineIteration()
    {
        var appId = NewApplication("iter", new Pipeline
        {
            Name = "Sprint",
            ReleaseIterationDays = 14,
            ReleaseDatePrompts = [new() { Name = "Target" }, new() { Name = "Freeze", DefaultStartDays = -3, DefaultDuration = 2 }],
            Stages = [new PipelineStage { Name = "Production" }]
        });
        API.Releases.CreateRelease(appId, "Sprint", "1.9", releaseDates: new Dictionary<string, (DateTime?, DateTime?)> { ["Target"] = (new DateTime(2026, 3, 1), null) });

        var number = API.Releases.CreateRelease(appId, "Sprint");

        Assert.Equal("1.10", number);
        var dates = DB.Releases_GetReleaseTargetDates(DB.Releases_GetReleaseSlim(appId, number).Release_Id).ToDictionary(d => d.Target_Name);
        Assert.Equal(new DateTime(2026, 3, 15), dates["Target"].Start_Date!.Value.Date);
        Assert.Equal(new DateTime(2026, 3, 12), dates["Freeze"].Start_Date!.Value.Date);
        Assert.Equal(new DateTime(2026, 3, 14), dates["Freeze"].End_Date!.Value.Date);
    }

    [Fact]
    public void ReleaseNumberAlreadyTakenIsRefused()
    {
        var appId = NewApplication("dup", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        API.Releases.CreateRelease(appId, "Release", "2.0");

        Assert.Throws<ArgumentException>(() => API.Releases.CreateRelease(appId, "Release", "2.0"));
    }

    [Fact]
    public void ReleaseEditChangesNamePipelineAndTargetDate()
    {
        var appId = NewApplication("edit", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Hotfix", new Pipeline { Name = "Hotfix", Stages = [new PipelineStage { Name = "Production" }] }.ToJson());
        API.Releases.CreateRelease(appId, "Release", "3.0", "Three");

        API.Releases.UpdateRelease(appId, "3.0", "Hotfix", " ", new DateTime(2026, 5, 1));

        var release = DB.Releases_GetReleaseSlim(appId, "3.0");
        Assert.Equal("Hotfix", release.Pipeline_Name);
        Assert.Equal("3.0", release.Release_Name);
        Assert.Equal(new DateTime(2026, 5, 1), Assert.Single(DB.Releases_GetReleaseTargetDates(release.Release_Id), d => d.Target_Name == "Target").Start_Date!.Value.Date);
        Assert.Throws<ArgumentException>(() => API.Releases.UpdateRelease(appId, "9.9", "Release", null, null));
    }

    [Fact]
    public void ReleaseDeployablesAreReplacedByThosePicked()
    {
        var appId = NewApplication("dep", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        var libAppId = NewApplication("lib", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        var web = StoredProcs.Applications_CreateOrUpdateDeployable(null, appId, "Web", Domains.DeployableTypes.Other).Execute().Value;
        var lib = StoredProcs.Applications_CreateOrUpdateDeployable(null, libAppId, "Lib", Domains.DeployableTypes.Other).Execute().Value;
        API.Releases.CreateRelease(libAppId, "Release", "2.0");
        var number = API.Releases.CreateRelease(appId, "Release", "1.0");
        API.Releases.UpdateReleaseDeployables(appId, number, [new ReleaseDeployable(web)]);

        API.Releases.UpdateReleaseDeployables(appId, number, [new ReleaseDeployable(lib, libAppId, "2.0")]);

        var picked = Assert.Single(DB.Releases_GetReleaseDeployables(appId, DB.Releases_GetReleaseSlim(appId, number).Release_Id));
        Assert.Equal("Lib", picked.Deployable_Name);
        Assert.Equal(Domains.DeployableInclusionTypes.Referenced, picked.InclusionType_Code);
        Assert.Equal("2.0", picked.Referenced_Release_Number);
    }

    [Fact]
    public void PipelineNotInTheRaftIsReportedNotThrown()
    {
        var appId = NewApplication("missing", new Pipeline { Name = "Release" });

        var result = Pipeline.LoadFromRaft(appId, "Nowhere");

        Assert.Null(result.Pipeline);
        Assert.Contains("\"Nowhere\" was not found", result.Error);
    }

    [Fact]
    public void PipelineStoredInTheOlderXmlFormLoadsWithItsStagesInOrder()
    {
        var appId = NewApplication("xml", new Pipeline { Name = "Unused" });
        const string stage = "Privobex.BuildMaster.Pipelines.PipelineStage";
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Legacy",
            "<Privobex.BuildMaster.Pipelines.Pipeline><Properties Name=\"Legacy\" EnforceStageSequence=\"False\"><Stages>"
            + $"<{stage}><Properties Name=\"Integration\" /></{stage}>"
            + $"<{stage}><Properties Name=\"Production\"><Gate><Privobex.BuildMaster.Pipelines.PipelineStageGate><Properties><GroupApprovals>"
            + "<Privobex.BuildMaster.Pipelines.GroupApproval><Properties Name=\"QA\" Count=\"2\" /></Privobex.BuildMaster.Pipelines.GroupApproval>"
            + $"</GroupApprovals></Properties></Privobex.BuildMaster.Pipelines.PipelineStageGate></Gate></Properties></{stage}>"
            + "</Stages></Properties></Privobex.BuildMaster.Pipelines.Pipeline>");

        var pipeline = Pipeline.LoadFromRaft(appId, "Legacy").Pipeline!;

        Assert.False(pipeline.EnforceStageSequence);
        Assert.Equal(["Integration", "Production"], pipeline.Stages.Select(s => s.Name));
        Assert.Equal(2, Assert.Single(pipeline.Stages[1].Gate.GroupApprovals).Count);
    }

    [Fact]
    public void GroupApprovalIsMetOnceEnoughMembersApproved()
    {
        var group = new GroupApproval { Name = "QA", Count = 2 };

        Assert.False(new ManualApprovalStatus(group, [new Tables.BuildApprovalsReceived_Extended { User_Name = "ann" }]).IsMet);
        Assert.True(new ManualApprovalStatus(group, [new Tables.BuildApprovalsReceived_Extended { User_Name = "ann" }, new Tables.BuildApprovalsReceived_Extended { User_Name = "bob" }]).IsMet);
        Assert.True(new ManualApprovalStatus(new UserApproval { Name = "ann" }, new Tables.BuildApprovalsReceived_Extended { User_Name = "ann" }).IsMet);
    }

    /// <summary>A release moved to another's place (the resequence page's call) takes it; those between move one step.</summary>
    [Fact]
    public void ReleaseResequencedToAnothersPlace_MovesThoseBetween()
    {
        var appId = NewApplication("seq", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        foreach (var number in new[] { "1.0", "2.0", "3.0" })
            API.Releases.CreateRelease(appId, "Release", number);

        DB.Releases_ResequenceRelease(appId, "3.0", DB.Releases_GetReleaseSlim(appId, "1.0").Release_Sequence);

        Assert.Equal(["2.0", "1.0", "3.0"], DB.Releases_GetReleases(appId).Select(r => r.Release_Number));
    }

    [Fact]
    public void ReleaseListsItsLatestStageDeployment()
    {
        var appId = NewApplication("latest", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        API.Releases.CreateRelease(appId, "Release", "1.0");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;

        var executionId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(DB.Builds_PromoteBuild(buildId, null, YNIndicator.No, "Production"), null, [], null, null);

        var release = Assert.Single(DB.Releases_GetReleases(appId));
        Assert.Equal((executionId, Domains.ExecutionRunState.Pending), (release.Latest_Execution_Id, release.Latest_Execution_RunState_Code));
        Assert.NotNull(release.Latest_Execution_Start_Date);
    }

    [Fact]
    public void DeploymentsInProgressAreTheStagesTargetExecutions()
    {
        var appId = NewApplication("inprog", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        API.Releases.CreateRelease(appId, "Release", "1.0");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], "Release", null, null).Value;
        var promotionId = DB.Builds_PromoteBuild(buildId, null, YNIndicator.No, "Production");
        var stageId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(promotionId, null, [], null, null);

        var targetId = DB.Builds_InitiateBuildExecution(promotionId, "Deploy", null, null, 0, stageId);

        Assert.Equal([targetId], DB.Builds_GetExecutionsInProgress(appId).Select(e => (int?)e.Execution_Id));
    }

    [Fact]
    public void PipelineRenamedInTheApplicationsActiveReleasesAndBuildsOnly()
    {
        var appId = NewApplication("ren", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] });
        API.Releases.CreateRelease(appId, "Release", "1.0");
        API.Releases.CreateRelease(appId, "Release", "2.0");
        DB.Context.Default.Releases_CancelRelease(appId, "1.0", null);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "2.0").Release_Id, null, [], "Release", null, null).Value;

        DB.Pipelines_RenamePipeline("Release", "Shipping", appId, YNIndicator.Yes, YNIndicator.No);

        Assert.Equal(["Release", "Shipping"], DB.Releases_GetReleases(appId).OrderBy(r => r.Release_Number).Select(r => r.Pipeline_Name));
        Assert.Equal("Shipping", new BuildModel(buildId).Build.Pipeline_Name);
    }

    private static int NewApplication(string prefix, Pipeline pipeline)
    {
        var appId = DB.Applications_CreateApplication(prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 10), "MajorMinor").Value;
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, pipeline.Name, pipeline.ToJson());
        return appId;
    }

    private static string Evaluate(string text, SimpleBuildMasterContext scope)
        => ProcessedString.Parse(text).Evaluate(new BuildMasterVariableEvaluationContext(scope)).AsString();
}
