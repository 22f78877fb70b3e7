using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// A build's deployments (stage deployment executions and the target executions under them) exported with the
/// application's history and imported back under another name, as the build page and the release lists read them.
/// </summary>
public sealed class ImportStageDeploymentTests
{
    [Fact]
    public async Task RestoredStageDeploymentHasItsTargetsUnderIt()
    {
        var (name, appId, promotionId) = NewPromotedBuild();
        Deploy(promotionId, 2);

        var (buildId, release) = await RestoreAsync(name, appId);

        var overview = DB.Builds_GetBuildOverview(buildId);
        var stage = Assert.Single(overview.PipelineStageDeploymentExecutions_Extended);
        Assert.Equal([0, 1], overview.PipelineStageTargetExecutions_Extended.Where(t => t.PipelineStageDeploymentExecution_Id == stage.Execution_Id).Select(t => t.PipelineStageTarget_Index).OrderBy(i => i));
        Assert.Equal(stage.Execution_Id, release.Latest_Execution_Id);
    }

    [Fact]
    public async Task PromotionDeployedAgainKeepsEachTargetUnderItsOwnDeployment()
    {
        var (name, appId, promotionId) = NewPromotedBuild();
        Deploy(promotionId, 1);
        Deploy(promotionId, 2);

        var (buildId, release) = await RestoreAsync(name, appId);

        var overview = DB.Builds_GetBuildOverview(buildId);
        var stages = overview.PipelineStageDeploymentExecutions_Extended.OrderBy(s => s.Execution_Id).ToList();
        Assert.Equal([1, 2], stages.Select(s => overview.PipelineStageTargetExecutions_Extended.Count(t => t.PipelineStageDeploymentExecution_Id == s.Execution_Id)));
        Assert.Equal(stages[1].Execution_Id, release.Latest_Execution_Id);
    }

    private static (string Name, int AppId, int PromotionId) NewPromotedBuild()
    {
        var name = "stg-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name, "MajorMinor").Value;
        var pipeline = new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Production" }] };
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, pipeline.Name, pipeline.ToJson());
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null);
        return (name, appId, DB.Builds_PromoteBuild(buildId, null, YNIndicator.Yes, "Production").Value);
    }

    /// <summary>A stage deployment of the promotion with its targets, as the service's StageDeployment queues them.</summary>
    private static void Deploy(int promotionId, int targetCount)
    {
        var stageId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(promotionId, null, [], null, null).Value;
        for (int index = 0; index < targetCount; index++)
            DB.Builds_InitiateBuildExecution(promotionId, "Deploy", null, null, index, stageId);
    }

    private static async Task<(int BuildId, Privobex.BuildMaster.Data.Tables.Releases_Extended Release)> RestoreAsync(string name, int appId)
    {
        var directory = Path.Combine(Path.GetTempPath(), "bm-export-" + Guid.NewGuid().ToString("N"));
        var executionId = DB.Executions_CreateManualExecution("Export", null).Value;
        using (var log = ScopedExecutionLog.Create(executionId, "Export"))
        {
            var context = new GeneralExecutionContext(executionId, log, CancellationToken.None);
            await new ExportApplicationExecution { ApplicationIds = [appId], OutputDirectory = directory, PackageVersion = "1.0.0", IncludeHistory = true }.ExecuteAsync(context);
            await new ImportApplicationExecution { FileName = Path.Combine(directory, name + "-1.0.0.upack"), ApplicationName = name + "-copy", ImportHistory = true }.ExecuteAsync(context);
        }

        var copyId = DB.Applications_GetApplication(null, name + "-copy").Application_Id;
        return (Assert.Single(DB.Builds_GetBuilds(copyId)).Build_Id, Assert.Single(DB.Releases_GetReleases(copyId)));
    }
}
