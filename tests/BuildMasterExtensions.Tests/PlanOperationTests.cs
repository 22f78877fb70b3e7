using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// The plan operations and functions a deployment plan commonly uses, each run in a plan
/// as the service's plan host runs it in a build's stage deployment.
/// </summary>
public sealed class PlanOperationTests : IClassFixture<ExtensionsFixture>
{
    public PlanOperationTests() => BuildMasterSdkConfig.Initialize();

    [Fact]
    public async Task FunctionWhoseParametersCountFromOneBindsItsFirstArgument()
    {
        var (buildId, execution) = NewStageDeployment();

        var (status, log) = await RunPlanAsync(execution, "Log-Information \"id: $BuildMasterId(build)\";");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Contains("id: " + buildId, log);
    }

    [Fact]
    public void StageDeploymentAndItsTargetExecutionAreRelated()
    {
        var (_, stage) = NewStageDeployment();
        var target = DB.Builds_InitiateBuildExecution(stage.Promotion_Id, "Deploy", null, null, 0, stage.Execution_Id).Value;

        // the execution pages' tabs and the in-progress page list the stage and its targets from either one
        Assert.Equal([stage.Execution_Id, target], DB.Executions_GetExecutionAndRelated(target).Select(e => e.Execution_Id).OrderBy(i => i));
        Assert.Equal([stage.Execution_Id, target], DB.Executions_GetExecutionAndRelated(stage.Execution_Id).Select(e => e.Execution_Id).OrderBy(i => i));
    }

    [Fact]
    public async Task ReleaseNotesFileIsWrittenFromItsTemplate()
    {
        var (_, stage) = NewStageDeployment();
        var target = DB.Executions_GetExecution(DB.Builds_InitiateBuildExecution(stage.Promotion_Id, "Deploy", null, null, 0, stage.Execution_Id).Value);
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        var file = Path.Combine(Path.GetTempPath(), "bm-notes-" + Guid.NewGuid().ToString("N") + ".html");

        var (status, log) = await RunPlanAsync(target, $"for server {server}\n{{\n    Generate-ReleaseNotes (Name: {file});\n}}");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Contains("<h1>", File.ReadAllText(file));
    }

    [Fact]
    public async Task ReleaseNotesHeadingShowsTheReleaseNameAsText()
    {
        var (_, stage) = NewStageDeployment();
        DB.Releases_CreateOrUpdateRelease(stage.Application_Id, "1.0", null, "R&D <beta>");
        var target = DB.Executions_GetExecution(DB.Builds_InitiateBuildExecution(stage.Promotion_Id, "Deploy", null, null, 0, stage.Execution_Id).Value);
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        var file = Path.Combine(Path.GetTempPath(), "bm-notes-" + Guid.NewGuid().ToString("N") + ".html");

        var (status, log) = await RunPlanAsync(target, $"for server {server}\n{{\n    Generate-ReleaseNotes (Name: {file});\n}}");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Contains("R&amp;D &lt;beta&gt;</h1>", File.ReadAllText(file));
    }

    [Fact]
    public async Task InvokeScriptRunsAPlanOfThePlansPage()
    {
        var (_, execution) = NewStageDeployment();
        var name = "helper-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        RaftItems.WriteItem(RaftItemType.Plan, execution.Application_Id.Value, name, "Log-Information \"helper ran\";");

        var (status, log) = await RunPlanAsync(execution, $"Invoke-Script {name};");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Contains("helper ran", log);
    }

    [Fact]
    public async Task FailingFunctionOutsideAnOperationIsCaught()
    {
        var (_, execution) = NewStageDeployment();

        var (_, log) = await RunPlanAsync(execution, "try\n{\n    foreach $App in @ApplicationsInGroup(no-such-group) { }\n}\ncatch\n{\n    Log-Information caught;\n}");

        Assert.Contains("caught", log);
    }

    [Fact]
    public async Task BuildsInReleaseFiltersByTheStatusAsItsHelpWritesIt()
    {
        var (_, execution) = NewStageDeployment();

        var (_, log) = await RunPlanAsync(execution, "foreach $B in @BuildsInRelease(1.0, $ApplicationName, active)\n{\n    Log-Information \"build $B\";\n}");

        Assert.Contains("build 1", log);
    }

    [Fact]
    public async Task ServerVariableResolvesInABlockOnItsServer()
    {
        var (_, execution) = NewStageDeployment();
        var server = "var-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var serverId = DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        DB.Variables_CreateOrUpdateVariable("SrvVar", "S", PrivobexLib.UTF8Encoding.GetBytes("on server"), Server_Id: serverId);

        var (status, log) = await RunPlanAsync(execution, $"for server {server}\n{{\n    Log-Information \"srv $SrvVar\";\n}}");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Contains("srv on server", log);
    }

    /// <summary>A build of a new application's release, promoted to its pipeline's Build stage, and that stage's deployment execution.</summary>
    private static (int BuildId, Privobex.BuildMaster.Data.Tables.Executions_Extended Execution) NewStageDeployment()
    {
        var appId = DB.Applications_CreateApplication("ops-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [new PipelineStage { Name = "Build" }] }.ToJson());
        API.Releases.CreateRelease(appId, "Release", "1.0", null);
        var build = BuildModel.CreateBuild(appId, "1.0", null, null, null, null);
        var executionId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(build.PromoteBuild("Build"), null, [], null, null).Value;
        return (build.BuildId, DB.Executions_GetExecution(executionId));
    }

    /// <summary>Runs the plan in the execution and returns its status and log.</summary>
    private static async Task<(ExecutionStatus Status, List<string> Log)> RunPlanAsync(Privobex.BuildMaster.Data.Tables.Executions_Extended execution, string plan)
    {
        var compiled = Compiler.CompileText(plan);
        Assert.Empty(compiled.Errors);
        ExecutionStatus status;
        using (var log = ScopedExecutionLog.Create(execution.Execution_Id, "Plan"))
        using (var host = new PlanExecutionHost(execution, log))
            status = await host.RunAsync(compiled.Script, CancellationToken.None);

        return (status, DB.Executions_GetLogEntries(execution.Execution_Id, null, null, YNIndicator.No).Select(e => PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text)).ToList());
    }
}
