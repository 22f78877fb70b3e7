using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using Privobex.Agents.Tests;
using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Extensibility.Agents.Ssh;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.EventListeners.Approvals;
using Privobex.BuildMaster.Extensibility.EventListeners.General;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Extensibility.ResourceMonitors;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Pipelines.Events;
using Privobex.BuildMaster.Web.Tests;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;
using Xunit;
using ApiKey = Privobex.BuildMaster.ApiKeys.ApiKey;

namespace Privobex.BuildMaster.Service.Tests;

/// <summary>
/// Builds queued through the program's procedures, run by the service's execution dispatcher. The service
/// claims every queued execution of its database, so these tests give it a database of its own (created
/// with the schema on the server tests/run started) and point the program's setting at it.
/// </summary>
public sealed class ServiceTests
{
    private static readonly Lazy<string> database = new(CreateDatabase);

    [Fact]
    public async Task QueuedBuildRunsItsPlanToSuccess()
    {
        var executionId = QueueBuild("""
            Log-Information "Building release $ReleaseNumber";
            Set-BuildVariable Color (Value: blue);
            OSExec "Log-Information `"from the nested plan`";";
            """);

        var execution = await RunServiceUntilCompleteAsync(executionId);

        Assert.True(execution.ExecutionStatus_Code == "S", string.Join("\n", LogTexts(executionId)));
        Assert.Equal(["Building release 1.0", "Variable set.", "from the nested plan"], LogTexts(executionId));
        var variable = Assert.Single(DB.Variables_GetBuildVariables(execution.Build_Id));
        Assert.Equal("Color", variable.Variable_Name);
    }

    [Fact]
    public async Task PlanThatFailsEndsTheExecutionAsFailed()
    {
        var executionId = QueueBuild("""
            Log-Information "before";
            OSExec "Log-Information missing its semicolon";
            Log-Information "never";
            """);

        var execution = await RunServiceUntilCompleteAsync(executionId);

        Assert.Equal("E", execution.ExecutionStatus_Code);
        var log = LogTexts(executionId);
        Assert.Equal("before", log[0]);
        Assert.Contains(log, l => l.StartsWith("The script has errors: "));
        Assert.DoesNotContain("never", log);
    }

    [Fact]
    public async Task PlanCallsAModuleOfItsApplication()
    {
        var executionId = QueueBuild("call Greet(Who: world);");
        var raftId = DB.Rafts_GetRafts().Single(r => r.Raft_Name == "Default").Raft_Id;
        var module = "module Greet<$Who>\n{\n    Log-Information \"hello $Who\";\n}\n";
        DB.Rafts_CreateOrUpdateRaftItem(raftId, (int)RaftItemType.Module, "Greet", null, null, PrivobexLib.UTF8Encoding.GetBytes(module), DB.Executions_GetExecution(executionId).Application_Id);

        var execution = await RunServiceUntilCompleteAsync(executionId);

        Assert.True(execution.ExecutionStatus_Code == "S", string.Join("\n", LogTexts(executionId)));
        Assert.Equal(["hello world"], LogTexts(executionId));
    }

    [Fact]
    public async Task DeploymentQueuedThroughTheApiRunsItsStageOnTheLocalAgentAndPromotesToTheNext()
    {
        var (suffix, buildId, promotionId, executionId) = QueueDeployment("Log-Information \"Deployed to $EnvironmentName from $ApplicationDirectory\";");

        // Production promotes automatically once Integration succeeded.
        var production = await RunServiceUntilCompleteAsync(() => DB.Builds_GetStageExecutions(buildId).SingleOrDefault(x => x.PipelineStage_Name == "Production")?.Execution_Id);
        var execution = DB.Executions_GetExecution(executionId);
        var target = DB.Executions_GetExecutions(100, "C", null).Single(x => x.PipelineStageDeploymentExecution_Id == executionId);
        Assert.True(execution.ExecutionStatus_Code == "S", string.Join("\n", LogTexts(executionId).Concat(LogTexts(target.Execution_Id))));
        Assert.Equal("S", target.ExecutionStatus_Code);
        Assert.Matches("^Deployed to Integration-" + suffix + " from /", Assert.Single(LogTexts(target.Execution_Id)));
        Assert.Equal("Completed", DB.Builds_GetPromotion(promotionId).PromotionStatus_Name);
        Assert.Equal("S", production.ExecutionStatus_Code);
        Assert.Equal("Production", DB.Builds_GetBuildById(buildId).Furthest_PipelineStage_Name);
    }

    /// <summary>Production does not allow multiple active builds: the release's later build, promoted into it automatically, rejects the earlier one there.</summary>
    [Fact]
    public async Task AutomaticPromotionRejectsTheReleasesEarlierBuildInAStageWithoutMultipleActiveBuilds()
    {
        var (_, first, _, _) = QueueDeployment("Log-Information \"Deployed\";");
        await RunServiceUntilCompleteAsync(() => DB.Builds_GetStageExecutions(first).SingleOrDefault(x => x.PipelineStage_Name == "Production")?.Execution_Id);
        var build = DB.Builds_GetBuildById(first);
        var second = DB.Builds_CreateBuild<DeploymentVariableEntry>(build.Application_Id, build.Release_Id, null, [], "Deploy", null, null).Value;
        DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(DB.Builds_PromoteBuild(second, null, YNIndicator.No, "Integration"), null, [], null, null);

        await RunServiceUntilCompleteAsync(() => DB.Builds_GetStageExecutions(second).SingleOrDefault(x => x.PipelineStage_Name == "Production")?.Execution_Id);

        Assert.Equal(["Rejected", "Active"], new[] { first, second }.Select(id => DB.Builds_GetBuildById(id).BuildStatus_Name));
    }

    /// <summary>Integration promotes automatically into Production, whose deployment window is not now: the promotion is scheduled for the scheduled promotion dispatcher, which waits for the window.</summary>
    [Fact]
    public async Task AutomaticPromotionIntoAStageOutsideItsDeploymentWindowsIsScheduled()
    {
        var tomorrow = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(DateTime.Now.AddDays(1).DayOfWeek);
        var (_, buildId, _, executionId) = QueueDeployment("Log-Information \"Deployed\";", new DeploymentWindow { StartTime = "00:00:00", EndTime = "23:59:59", Days = [tomorrow] });

        var execution = await RunServiceUntilCompleteAsync(executionId);

        Assert.Equal("S", execution.ExecutionStatus_Code);
        Assert.Equal("Production", Assert.Single(DB.Promotions_GetScheduledForBuild(buildId, null, null)).PipelineStage_Name);
        Assert.Equal(["Integration"], DB.Builds_GetStageExecutions(buildId).Select(x => x.PipelineStage_Name));
    }

    [Fact]
    public async Task DeploymentWhoseTargetFailsFailsItsPromotionAndGoesNoFurther()
    {
        var (_, buildId, promotionId, executionId) = QueueDeployment("Log-Information missing its semicolon");

        var execution = await RunServiceUntilCompleteAsync(executionId);

        Assert.Equal("E", execution.ExecutionStatus_Code);
        Assert.Contains(LogTexts(executionId), l => l.StartsWith("Execution #") && l.EndsWith(" failed."));
        Assert.Equal("Failed", DB.Builds_GetPromotion(promotionId).PromotionStatus_Name);
        Assert.Equal(["Integration"], DB.Builds_GetStageExecutions(buildId).Select(x => x.PipelineStage_Name));
    }

    [Fact]
    public async Task CancelingADeploymentCancelsItsRunningTarget()
    {
        var (_, _, _, executionId) = QueueDeployment("Sleep 20;");

        // The deployment is canceled (as its in-progress page does) once its target runs; the wait ends when the target ends.
        var target = await RunServiceUntilCompleteAsync(() =>
        {
            var running = DB.Executions_GetExecutions(100, "X", null).SingleOrDefault(x => x.PipelineStageDeploymentExecution_Id == executionId);
            if (running != null)
                DB.Executions_CancelExecution(executionId);
            return DB.Executions_GetExecution(executionId).ExecutionRunState_Code == "C" ? DB.Executions_GetExecutions(100, null, null).Single(x => x.PipelineStageDeploymentExecution_Id == executionId).Execution_Id : null;
        });

        Assert.Equal("E", target.ExecutionStatus_Code);
        Assert.NotNull(target.CanceledOn_Date);
    }

    /// <summary>Integration's pre-deployment step sets a build variable before its target runs and its post-deployment step runs after it; the pipeline's completion listener runs in an execution of its own once Production deployed.</summary>
    [Fact]
    public async Task StageStepsRunAroundItsTargetsAndCompletionListenersInTheirExecution()
    {
        var (_, buildId, _, executionId) = QueueDeployment("Log-Information \"Deployed\";", edit: p =>
        {
            p.Stages[0].PreDeploymentSteps = [new SetVariableStep("Checked", "yes").ToPreDeploymentStep()];
            p.Stages[0].PostDeploymentSteps = [new CustomOtterScriptStep("Log-Information \"after success\";").ToPostDeploymentStep(false), new CustomOtterScriptStep("Log-Information \"after failure\";").ToPostDeploymentStep(true)];
            p.EventListeners = [new SetVariableEventListener { Event = PipelineEvent.AfterPipelineCompletion, Name = "Completed", Value = "yes" }];
        });

        var completion = await RunServiceUntilCompleteAsync(() => DB.Executions_GetExecutions(100, null, null).SingleOrDefault(x => x.ExecutionMode_Code == "P" && x.Build_Id == buildId)?.Execution_Id);

        Assert.True(completion.ExecutionStatus_Code == "S", string.Join("\n", LogTexts(completion.Execution_Id)));
        Assert.Equal(["Checked", "Completed"], DB.Variables_GetBuildVariables(buildId).Select(v => v.Variable_Name).OrderBy(n => n));
        var log = LogTexts(executionId);
        Assert.Equal(["Variable set.", "after success"], [log[0], log[log.FindIndex(l => l.EndsWith(" succeeded.")) + 1]]);
        Assert.DoesNotContain("after failure", log);
    }

    /// <summary>Variables set on the pipeline's page and on Integration's reach Integration's target, the stage's over the pipeline's.</summary>
    [Fact]
    public async Task StageTargetResolvesThePipelinesAndItsStagesVariables()
    {
        var (_, _, _, executionId) = QueueDeployment("Log-Information \"$StageVar $PipeVar\";", edit: p =>
        {
            p.Variables = new Dictionary<string, VariableValueJsonModel> { ["PipeVar"] = new("pv", false), ["StageVar"] = new("pipeline's", false) };
            p.Stages[0].Variables = new Dictionary<string, VariableValueJsonModel> { ["StageVar"] = new("sv1", false) };
        });

        var target = await RunServiceUntilCompleteAsync(() => DB.Executions_GetExecutions(100, "C", null).SingleOrDefault(x => x.PipelineStageDeploymentExecution_Id == executionId)?.Execution_Id);

        Assert.Equal(["sv1 pv"], LogTexts(target.Execution_Id));
    }

    [Fact]
    public async Task ServerAcquiredFromAPoolGoesBackWhenItsExecutionEnds()
    {
        _ = database.Value;
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var serverId = DB.Servers_CreateOrUpdateServer("pool-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        DB.ServerRoles_CreateOrUpdateServerRole("pool-" + suffix, serverId.ToString());
        // Neither plan releases the role's one server: the second gets it only once the first execution has ended.
        var plan = $"Acquire-Server (Role: pool-{suffix}, ServerName => $Held);\nLog-Information \"holding $Held\";";
        var first = QueueBuild(plan);
        var second = QueueBuild(plan);

        var execution = await RunServiceUntilCompleteAsync(() => DB.Executions_GetExecution(first).ExecutionRunState_Code == "C" ? second : null);

        Assert.Equal("S", DB.Executions_GetExecution(first).ExecutionStatus_Code);
        Assert.Equal("S", execution.ExecutionStatus_Code);
        Assert.Contains("holding pool-" + suffix, LogTexts(second));
    }

    [Fact]
    public async Task DeploymentTargetOnServerRolesRunsItsPlanOnTheRolesServersInItsEnvironment()
    {
        var (suffix, appId) = CreateDeployableApplication("Create-Artifact app (From: " + AppDomain.CurrentDomain.BaseDirectory + ", Include: xunit.core.dll);");
        // Two servers of the role, as the target page saves "Specific server roles...": only the one in Integration runs the plan.
        var inEnvironment = DB.Servers_CreateOrUpdateServer("role-in-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes,
            EnvironmentIds_Csv: DB.Environments_GetEnvironments().Single(e => e.Environment_Name == "Integration-" + suffix).Environment_Id.ToString());
        var elsewhere = DB.Servers_CreateOrUpdateServer("role-out-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        DB.ServerRoles_CreateOrUpdateServerRole("role-" + suffix, inEnvironment + "," + elsewhere);
        var pipeline = PipelineCache.GetPipeline(appId, "Deploy").Pipeline;
        pipeline.Stages[0].Targets[0] = new PipelineStageTarget { ScriptId = "DeployPlan", EnvironmentName = "Integration-" + suffix, DefaultServerContext = DefaultTargetServerContext.RolesAndEnvironment, ServerRoleNames = ["role-" + suffix] };
        var raftId = DB.Rafts_GetRafts().Single(r => r.Raft_Name == "Default").Raft_Id;
        DB.Rafts_CreateOrUpdateRaftItem(raftId, (int)RaftItemType.Pipeline, "Deploy", null, null, PrivobexLib.UTF8Encoding.GetBytes(pipeline.ToJson()), appId);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null).Value;
        var promotionId = DB.Builds_PromoteBuild(buildId, "to integration", YNIndicator.No, "Integration");
        var executionId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(promotionId, null, [], null, null).Value;

        await RunServiceUntilCompleteAsync(executionId);

        var target = DB.Executions_GetExecutions(100, "C", null).Single(x => x.PipelineStageDeploymentExecution_Id == executionId);
        Assert.True(target.ExecutionStatus_Code == "S", string.Join("\n", LogTexts(target.Execution_Id)));
        Assert.Single(LogTexts(target.Execution_Id), l => l.StartsWith("Getting list of files in "));
    }

    /// <summary>The policy as the retention policy editor saves it: its pipeline "(any)" posted as "".</summary>
    [Fact]
    public async Task RetentionPolicyExecutionPurgesTheBuildsItsPolicyNames()
    {
        _ = database.Value;
        var appId = DB.Applications_CreateApplication("ret-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        var builds = Enumerable.Range(0, 3).Select(_ => DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null)).ToList();
        var policyId = DB.RetentionPolicies_CreateOrUpdateRetentionPolicy(
            RetentionPolicy_Name: "keep one", PurgeType_Code: "B", PurgeIn_Application_Id: appId, PurgeIn_ApplicationGroup_Id: null,
            PurgeIn_OnlyDeployedReleases_Indicator: null, PurgeIn_OnlyRejectedBuilds_Indicator: null, PurgeOrphanedArtifacts_Indicator: null,
            PurgeIn_Pipeline_Name: "", PurgeIn_Environment_Id: null, Retention_Count: 1, Retention_Size: null, Retention_Days_Count: null,
            PurgeWindow_Start_Minutes: null, PurgeWindow_Duration_Minutes: null, Active_Indicator: YNIndicator.Yes);
        var executionId = DB.Executions_CreateRetentionPolicyExecution(policyId, YNIndicator.No).Value;

        var execution = await RunServiceUntilCompleteAsync(executionId);

        Assert.Equal("S", execution.ExecutionStatus_Code);
        Assert.Equal([builds[2]], builds.Where(b => DB.Builds_GetBuildById(b) != null));
    }

    [Fact]
    public async Task ServerCheckerRecordsAServerWhoseAgentDoesNotAnswerAsInError()
    {
        _ = database.Value;
        var name = "srv-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var agent = new SshAgent { AgentHostName = "127.0.0.1", Port = 1, UserName = "nobody" };
        DB.Servers_CreateOrUpdateServer(name, Persistence.SerializeToPersistedObjectXml(agent), YNIndicator.Yes);

        var host = new ServiceHost(TimeSpan.FromMinutes(1));
        await host.StartAsync();
        try
        {
            var timeout = Stopwatch.StartNew();
            while (DB.Servers_GetServers(YNIndicator.No).Single(s => s.Server_Name == name).ServerStatus_Code != Domains.ServerStatus.Error && timeout.Elapsed < TimeSpan.FromSeconds(60))
                await Task.Delay(100);
        }
        finally
        {
            await host.StopAsync();
        }

        var server = DB.Servers_GetServers(YNIndicator.No).Single(s => s.Server_Name == name);
        Assert.Equal(Domains.ServerStatus.Error, server.ServerStatus_Code);
        Assert.StartsWith($"Server {name} could not be reached: ", Assert.Single(DB.Servers_GetServerLogs(server.Server_Id, 10)).Message_Text);
    }

    /// <summary>An SSH server saved as the server page saves it with "Temp path:" left empty (no temp path).</summary>
    [Fact]
    public async Task ServerCheckerMarksAnSshServerSavedWithoutATempPathReady()
    {
        _ = database.Value;
        using var sshd = new LocalSshd();
        var name = "ssh-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var agent = new SshAgent { AgentHostName = "127.0.0.1", Port = sshd.Port, UserName = sshd.UserName, PrivateKey = PrivobexLib.UTF8Encoding.GetString(sshd.ClientKey) };
        DB.Servers_CreateOrUpdateServer(name, Persistence.SerializeToPersistedObjectXml(agent), YNIndicator.Yes);

        var host = new ServiceHost(TimeSpan.FromMinutes(1));
        await host.StartAsync();
        try
        {
            var timeout = Stopwatch.StartNew();
            while (DB.Servers_GetServers(YNIndicator.No).Single(s => s.Server_Name == name).ServerStatus_Code is null or Domains.ServerStatus.Unknown or Domains.ServerStatus.Checking && timeout.Elapsed < TimeSpan.FromSeconds(60))
                await Task.Delay(100);
        }
        finally
        {
            await host.StopAsync();
        }

        var server = DB.Servers_GetServers(YNIndicator.No).Single(s => s.Server_Name == name);
        Assert.True(server.ServerStatus_Code == Domains.ServerStatus.Ready, string.Join("\n", DB.Servers_GetServerLogs(server.Server_Id, 10).Select(l => l.Message_Text)));
    }

    /// <summary>bmservice.exe run from its own folder with the example extension (017, which builds on 001) in the extensions folder.</summary>
    [Fact]
    public async Task ServiceWithTheExampleExtensionInstalledMarksALocalServerReady()
    {
        _ = database.Value;
        var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        var extensions = Path.Combine(Path.GetTempPath(), "bm-service-ext-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(extensions);
        using (var package = ZipFile.Open(Path.Combine(extensions, "Privobex.BuildMasterExtensions.Tutorials.upack"), ZipArchiveMode.Create))
            package.CreateEntryFromFile(Path.Combine(root, "Privobex.BuildMasterExtensions.Tutorials/bin/Debug/Privobex.BuildMasterExtensions.Tutorials.dll"), "package/Privobex.BuildMasterExtensions.Tutorials.dll");
        DB.Configuration_SetValue("Extensions.ExtensionsPath", extensions);
        var name = "local-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        DB.Servers_CreateOrUpdateServer(name, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);

        using var service = Process.Start(new ProcessStartInfo("mono", $"\"{root}/Privobex.BuildMaster/service/bin/Debug/bmservice.exe\" run") { UseShellExecute = false });
        try
        {
            var timeout = Stopwatch.StartNew();
            while (DB.Servers_GetServers(YNIndicator.No).Single(s => s.Server_Name == name).ServerStatus_Code is null or Domains.ServerStatus.Unknown or Domains.ServerStatus.Checking && timeout.Elapsed < TimeSpan.FromSeconds(60))
                await Task.Delay(100);
        }
        finally
        {
            service.Kill();
            DB.Configuration_SetValue("Extensions.ExtensionsPath", null);
        }

        var server = DB.Servers_GetServers(YNIndicator.No).Single(s => s.Server_Name == name);
        Assert.True(server.ServerStatus_Code == Domains.ServerStatus.Ready, string.Join("\n", DB.Servers_GetServerLogs(server.Server_Id, 10).Select(l => l.Message_Text)));
    }

    [Fact]
    public async Task WebApplicationReachesTheServiceThroughTheNodeMessageQueue()
    {
        _ = database.Value;
        var host = new ServiceHost(TimeSpan.FromMinutes(1));
        await host.StartAsync();
        try
        {
            // Both sides poll the table every five seconds and a request waits ten for its reply: the web
            // side starts polling half a period after the service, as two processes would.
            await Task.Delay(2500);
            var webId = await ClusterNodeConfiguration.GetOrUpdateWebId();
            using var web = new DatabaseMessageQueue(webId.Value, m => Task.FromResult<object>(null));
            web.StartListening();

            var runners = (TaskRunnerStatus[])await web.SendMessageWithResponseAsync(new GetExecuterStatusMessage(), host.NodeId);
            Assert.Equal([TaskRunnerNames.ExecutionDispatcher, TaskRunnerNames.ScheduledBuildDispatcher, TaskRunnerNames.RetentionPolicyDispatcher, TaskRunnerNames.ServerChecker, TaskRunnerNames.SystemExecutionPurge,
                TaskRunnerNames.ScheduledPromotionDispatcher, TaskRunnerNames.EventListenerDispatcher, TaskRunnerNames.PipelineStageValidator, TaskRunnerNames.ResourceMonitor], runners.Select(r => r.TaskRunnerName));
            Assert.All(runners, r => Assert.NotNull(r.LastRunTime));
        }
        finally
        {
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task AMessageWhoseHandlerFailsLeavesTheQueueAnsweringTheNextRequest()
    {
        _ = database.Value;
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        var serviceId = DB.ClusterNodes_CreateOrUpdate("queue-service-" + suffix, "S", null).Value;
        var webId = DB.ClusterNodes_CreateOrUpdate("queue-web-" + suffix, "W", null).Value;
        using var service = new DatabaseMessageQueue(serviceId, m => "fail".Equals(m) ? Task.FromException<object>(new InvalidOperationException("handler failed")) : Task.FromResult<object>(m));
        service.StartListening();
        await Task.Delay(2500);
        using var web = new DatabaseMessageQueue(webId, m => Task.FromResult<object>(null));
        web.StartListening();

        await web.SendMessageAsync("fail", serviceId);
        Assert.Equal("ping", await web.SendMessageWithResponseAsync("ping", serviceId));
    }

    [Fact]
    public async Task RecurringScheduleCreatesABuildOfTheActiveReleaseWhenDueAndDeploysItToTheFirstStage()
    {
        var (_, appId) = CreateDeployableApplication("Log-Information \"Deployed to $EnvironmentName\";");
        // Daily, once, at the current minute (server local time), as the web application's recurring build page saves it; last run the day before.
        var minutes = (int)DateTime.Now.TimeOfDay.TotalMinutes;
        var scheduleId = DB.BuildSchedules_CreateOrUpdateRecurring(null, "nightly", appId, minutes, null, null, "Daily", 1, null, null, null, null, null, null,
            Domains.BuildScheduleReleaseTypeFilter.All, null, null, null, YNIndicator.Yes);
        DB.BuildSchedules_SetLastExecutionDate(scheduleId, DateTime.Now.AddDays(-1));

        var host = new ServiceHost(TimeSpan.FromMilliseconds(200));
        await host.StartAsync();
        Data.Tables.Executions_Extended deployment = null;
        try
        {
            var timeout = Stopwatch.StartNew();
            while (deployment?.ExecutionRunState_Code != "C" && timeout.Elapsed < TimeSpan.FromSeconds(60))
            {
                await Task.Delay(100);
                var created = DB.Builds_GetBuilds(appId).FirstOrDefault();
                deployment = created == null ? null : DB.Builds_GetStageExecutions(created.Build_Id).Where(x => x.PipelineStage_Name == "Integration").Select(x => DB.Executions_GetExecution(x.Execution_Id)).FirstOrDefault();
            }
            // The schedule ran for this day's time: a second pass creates nothing more.
            host.Runners.Single(r => r.TaskRunnerName == TaskRunnerNames.ScheduledBuildDispatcher).Trigger();
            await Task.Delay(1000);
        }
        finally
        {
            await host.StopAsync();
        }

        var build = Assert.Single(DB.Builds_GetBuilds(appId));
        Assert.Equal("3.0", build.Release_Number);
        Assert.Equal("S", deployment?.ExecutionStatus_Code);
    }

    [Fact]
    public async Task NewRecurringScheduleWaitsForItsNextSlotAfterItWasSaved()
    {
        var (_, appId) = CreateDeployableApplication("Log-Information \"Deployed\";");
        // Every 5 minutes from midnight: today's latest slot came before it was saved.
        DB.BuildSchedules_CreateOrUpdateRecurring(null, "every 5", appId, 0, null, 5, "Daily", 1, null, null, null, null, null, null,
            Domains.BuildScheduleReleaseTypeFilter.All, null, null, null, YNIndicator.Yes);

        await new ScheduledBuildDispatcher().RunAsync(CancellationToken.None);

        Assert.Empty(DB.Builds_GetBuilds(appId));
    }

    [Fact]
    public async Task DeploymentQueuedThroughTheBuildModelRunsToSuccess()
    {
        var (_, appId) = CreateDeployableApplication("Log-Information \"Deployed $Size to $EnvironmentName\";");
        var model = await BuildModel.CreateBuildAsync(appId, "3.0", null, null, new Dictionary<string, string> { ["Color"] = "blue" }, null);
        var executionId = await model.DeployBuildAsync(await model.PromoteBuildAsync(model.Pipeline.Stages[0].Name), new Dictionary<string, string> { ["Size"] = "large" });

        var host = new ServiceHost(TimeSpan.FromMilliseconds(200));
        await host.StartAsync();
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            await BuildModel.WaitForExecutionAsync(executionId, timeout.Token);
        }
        finally
        {
            await host.StopAsync();
        }

        var target = DB.Executions_GetExecutions(100, "C", null).Single(x => x.PipelineStageDeploymentExecution_Id == executionId);
        Assert.True(DB.Executions_GetExecution(executionId).ExecutionStatus_Code == "S", string.Join("\n", LogTexts(executionId).Concat(LogTexts(target.Execution_Id))));
        Assert.StartsWith("Deployed large to Integration-", Assert.Single(LogTexts(target.Execution_Id)));
        Assert.Equal("Deploy", DB.Builds_GetBuildById(model.BuildId).Pipeline_Name);
        Assert.Equal("Color", Assert.Single(DB.Variables_GetBuildVariables(model.BuildId)).Variable_Name);
    }

    [Fact]
    public async Task DeploymentQueuedThroughTheJsonApiOverHttpRunsToSuccess()
    {
        var (suffix, appId) = CreateDeployableApplication("Log-Information \"Deployed to $EnvironmentName\";");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null).Value;
        DB.ApiKeys_CreateOrUpdateApiKey("svc-" + suffix, null, Persistence.SerializeToPersistedObjectXml(new ApiKey { AllowNativeApi = true }));

        // The build's promotion and its stage deployment, as a user queues them with the JSON API.
        string executionId;
        using (var web = new PipelineTests.WebHost(typeof(JsonApiWebModule)))
        {
            var key = ("X-ApiKey", "svc-" + suffix);
            var (status, promotionId) = await web.SendAsync(HttpMethod.Post, "api/json/Builds_PromoteBuild", key, new() { ["Build_Id"] = buildId.ToString(), ["PromoteTo_PipelineStage_Name"] = "Integration" });
            Assert.True(status == HttpStatusCode.OK, promotionId);
            (status, executionId) = await web.SendAsync(HttpMethod.Post, "api/json/Executions_CreatePipelineStageDeploymentExecution", key, new() { ["Promotion_Id"] = promotionId });
            Assert.True(status == HttpStatusCode.OK, executionId);
        }

        var execution = await RunServiceUntilCompleteAsync(int.Parse(executionId));

        var target = DB.Executions_GetExecutions(100, "C", null).Single(x => x.PipelineStageDeploymentExecution_Id == execution.Execution_Id);
        Assert.True(execution.ExecutionStatus_Code == "S", string.Join("\n", LogTexts(execution.Execution_Id).Concat(LogTexts(target.Execution_Id))));
        Assert.Equal("Deployed to Integration-" + suffix, Assert.Single(LogTexts(target.Execution_Id)));
    }

    [Fact]
    public async Task EventListenerOfTheApplicationRunsItsPlanWhenADeploymentTargetCompletes()
    {
        var (suffix, buildId, _, _) = QueueDeployment("Log-Information \"Deployed\";");
        var appId = DB.Builds_GetBuildById(buildId).Application_Id;
        // As the listener page saves it: its event codes, its applications.
        var listener = new OtterScriptEventListener { EventCodes = [ExecutionCompleteEvent.EventCode], PlanText = $"Log-Information \"completed {suffix}\";" };
        DB.EventListeners_CreateOrUpdateEventListener("OtterScript", Persistence.SerializeToPersistedObjectXml(listener), "Admin", YNIndicator.Yes, string.Join(",", listener.GetEventTypes()), appId.ToString(), "", "", "|||");

        var execution = await RunServiceUntilCompleteAsync(() => DB.Executions_GetExecutions(100, "C", null).FirstOrDefault(x => x.ExecutionMode_Code == "E" && x.PlanText_Bytes != null && PrivobexLib.UTF8Encoding.GetString(x.PlanText_Bytes).Contains(suffix))?.Execution_Id);

        Assert.Equal(["completed " + suffix], LogTexts(execution.Execution_Id));
        var occurrence = DB.Events_GetEventOccurrences(appId, null, null).Last(o => o.Event_Code == ExecutionCompleteEvent.EventCode);
        var detail = Assert.Single(DB.Events_GetEventOccurrence(occurrence.EventOccurence_Id).EventOccurenceDetails);
        Assert.Equal("Execution_Id", detail.Detail_Name);
        Assert.Equal(buildId, DB.Builds_GetPipelineStageTargetExecution(int.Parse(detail.Detail_Value)).Build_Id);
    }

    [Fact]
    public async Task EventListenerPlanRunsInTheApplicationReleaseAndBuildItsEventNames()
    {
        var (suffix, appId) = CreateDeployableApplication("Log-Information \"Deployed\";");
        var listener = new OtterScriptEventListener { EventCodes = [BuildCreatedEvent.EventCode], PlanText = $"Log-Information Build $BuildNumber of $ApplicationName $ReleaseNumber created {suffix};" };
        DB.EventListeners_CreateOrUpdateEventListener("OtterScript", Persistence.SerializeToPersistedObjectXml(listener), "Admin", YNIndicator.Yes, string.Join(",", listener.GetEventTypes()), appId.ToString(), "", "", "|||");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null);

        var execution = await RunServiceUntilCompleteAsync(() => DB.Executions_GetExecutions(100, "C", null).FirstOrDefault(x => x.ExecutionMode_Code == "E" && x.PlanText_Bytes != null && PrivobexLib.UTF8Encoding.GetString(x.PlanText_Bytes).Contains(suffix))?.Execution_Id);

        Assert.Equal([$"Build {DB.Builds_GetBuildById(buildId).Build_Number} of dep-{suffix} 3.0 created {suffix}"], LogTexts(execution.Execution_Id));
    }

    [Fact]
    public async Task ScheduledPromotionIsDeployedOnceItsTimeHasPassed()
    {
        var (_, appId) = CreateDeployableApplication("Log-Information \"Deployed to $EnvironmentName\";");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null).Value;
        DB.Promotions_SchedulePromotion(buildId, "Integration", DateTime.UtcNow.AddMinutes(-1));

        var execution = await RunServiceUntilCompleteAsync(() => DB.Builds_GetStageExecutions(buildId).SingleOrDefault(x => x.PipelineStage_Name == "Integration")?.Execution_Id);

        Assert.Equal("S", execution.ExecutionStatus_Code);
        Assert.Equal("Scheduled promotion.", DB.Builds_GetPromotions(buildId).Single(p => p.PipelineStage_Name == "Integration").Comments_Text);
        Assert.Empty(DB.Promotions_GetScheduledForBuild(buildId, null, null));
    }

    /// <summary>A forced promotion (the promote page's) takes the build's scheduled promotion to that stage away, so the dispatcher does not promote it again.</summary>
    [Fact]
    public async Task ForcedPromotionRemovesTheBuildsScheduledPromotionToItsStage()
    {
        var (_, appId) = CreateDeployableApplication("Log-Information \"Deployed\";");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null).Value;
        DB.Promotions_SchedulePromotion(buildId, "Production", DateTime.UtcNow.AddDays(1));

        await new BuildModel(buildId).PromoteBuildAsync("Production", null, force: true);

        Assert.Empty(DB.Promotions_GetScheduledForBuild(buildId, null, null));
    }

    /// <summary>The message the web application's pipeline save page sends has the running service read its pipelines again.</summary>
    [Fact]
    public async Task ReapplyConfigurationMessageHasTheServiceReadTheSavedPipeline()
    {
        var appId = new ApplicationId(CreateDeployableApplication("Log-Information \"Deployed\";").ApplicationId);
        Assert.Equal(["Integration", "Production"], PipelineCache.GetPipeline(appId, "Deploy").Pipeline.Stages.Select(s => s.Name));
        var saved = new Pipeline { Name = "Deploy", Stages = [new PipelineStage { Name = "Production" }] };
        DB.Rafts_CreateOrUpdateRaftItem(DB.Rafts_GetRafts().Single(r => r.Raft_Name == "Default").Raft_Id, (int)RaftItemType.Pipeline, "Deploy", null, null, PrivobexLib.UTF8Encoding.GetBytes(saved.ToJson()), appId.Id);

        await new ServiceHost(TimeSpan.FromMinutes(1)).HandleMessageAsync(new ReapplyConfigurationMessage());

        Assert.Equal(["Production"], PipelineCache.GetPipeline(appId, "Deploy").Pipeline.Stages.Select(s => s.Name));
    }

    [Fact]
    public async Task VerifierMessageRecordsTheStatusOfEachRequirementOfTheBuildsStages()
    {
        _ = database.Value;
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        PipelineStage stage(string name, string exePath) => new() { Name = name, Gate = { AutomaticApprovals = { new CommandLinePromotionRequirement { ExePath = exePath } } } };
        var pipeline = new Pipeline { Name = "Checked", Stages = [stage("Integration", "/bin/true"), stage("Production", "/bin/false")] };
        var appId = DB.Applications_CreateApplication("req-" + suffix);
        DB.Rafts_CreateOrUpdateRaftItem(DB.Rafts_GetRafts().Single(r => r.Raft_Name == "Default").Raft_Id, (int)RaftItemType.Pipeline, "Checked", null, null, PrivobexLib.UTF8Encoding.GetBytes(pipeline.ToJson()), appId);
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Checked", null);

        var host = new ServiceHost(TimeSpan.FromMinutes(1));
        await host.StartAsync();
        try
        {
            // After the validator's first pass, the build is verified only because the message names it.
            var validator = host.Runners.Single(r => r.TaskRunnerName == TaskRunnerNames.PipelineStageValidator);
            while (validator.NextRunTime == null)
                await Task.Delay(100);
            var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id, null, [], null, null, null).Value;
            await host.HandleMessageAsync(new RunPromotionRequirementVerifierExecuterMessage(buildId));

            var timeout = Stopwatch.StartNew();
            while (DB.Promotions_GetApprovalsReceived(buildId, null).Count < 2 && timeout.Elapsed < TimeSpan.FromSeconds(30))
                await Task.Delay(100);

            var received = DB.Promotions_GetApprovalsReceived(buildId, null).OrderBy(a => a.PipelineStage_Name).ToList();
            Assert.Equal(["Integration:met:/bin/true returned exit code 0.", "Production:not met:/bin/false returned exit code 1."], received.Select(a => $"{a.PipelineStage_Name}:{a.Comments_Text}:{a.Requirement_Description}"));
            Assert.All(received, a => Assert.Equal("A", a.RequirementType_Code));
        }
        finally
        {
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task ScheduledJobCreatesABuildInTheLatestReleaseWhenItsScheduleFallsDue()
    {
        var (suffix, appId) = CreateDeployableApplication("Log-Information unused;");
        // As the repository monitor page saves a scheduled job; every second.
        await new DB.Context().RepositoryMonitors_CreateOrUpdateRepositoryMonitorAsync("job-" + suffix, appId, null, Persistence.SerializeToPersistedObjectXml(new ScheduledJobMonitor()), "* * * * * ?", true, null, null, null, null);

        var host = new ServiceHost(null);
        await host.StartAsync();
        try
        {
            var timeout = Stopwatch.StartNew();
            while (DB.Builds_GetBuilds(appId).Count == 0 && timeout.Elapsed < TimeSpan.FromSeconds(30))
            {
                await Task.Delay(1000);
                host.RunExecuter(TaskRunnerNames.ResourceMonitor, null);
            }
        }
        finally
        {
            await host.StopAsync();
        }

        // The job falls due every second, so the host's own run and the test's may each have made one.
        var builds = DB.Builds_GetBuilds(appId);
        Assert.NotEmpty(builds);
        Assert.All(builds, b => Assert.Equal("3.0", b.Release_Number));
        Assert.NotNull(DB.RepositoryMonitors_GetRepositoryMonitors(YNIndicator.Yes).Single(m => m.RepositoryMonitor_Name == "job-" + suffix).LastRun_Date);
    }

    [Fact]
    public async Task ScheduledJobRunsNowWhenTheTriggerPagesAskForIt()
    {
        var (suffix, appId) = CreateDeployableApplication("Log-Information unused;");
        // Not due before 2099: only the pages' "run now" (RunRepositoryMonitorExecuter's message) runs it.
        var jobId = await new DB.Context().RepositoryMonitors_CreateOrUpdateRepositoryMonitorAsync("now-" + suffix, appId, null, Persistence.SerializeToPersistedObjectXml(new ScheduledJobMonitor()), "0 0 0 1 1 ? 2099", true, null, null, null, null);

        var host = new ServiceHost(null);
        await host.StartAsync();
        try
        {
            await host.HandleMessageAsync(new Privobex.BuildMaster.Messaging.RunExecuterMessage(TaskRunnerNames.ScmTriggerDispatcher, jobId.Value));
            var timeout = Stopwatch.StartNew();
            while (DB.Builds_GetBuilds(appId).Count == 0 && timeout.Elapsed < TimeSpan.FromSeconds(30))
                await Task.Delay(500);
        }
        finally
        {
            await host.StopAsync();
        }

        Assert.Equal("3.0", Assert.Single(DB.Builds_GetBuilds(appId)).Release_Number);
    }

    /// <summary>
    /// A build of an application whose pipeline deploys the plan to Integration and then, promoting
    /// automatically, to Production (each on a local agent server), promoted to Integration and its
    /// deployment queued as the JSON API's Builds_PromoteBuild and Executions_CreatePipelineStageDeploymentExecution do.
    /// </summary>
    private static (string Suffix, int BuildId, int? PromotionId, int ExecutionId) QueueDeployment(string plan, DeploymentWindow productionWindow = null, Action<Pipeline> edit = null)
    {
        var (suffix, appId) = CreateDeployableApplication(plan, productionWindow, edit);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null).Value;

        var promotionId = DB.Builds_PromoteBuild(buildId, "to integration", YNIndicator.No, "Integration");
        var executionId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(promotionId, null, [], null, null).Value;
        return (suffix, buildId, promotionId, executionId);
    }

    /// <summary>An application whose release 3.0 has the pipeline described above (Production with the deployment window given).</summary>
    private static (string Suffix, int ApplicationId) CreateDeployableApplication(string plan, DeploymentWindow productionWindow = null, Action<Pipeline> edit = null)
    {
        _ = database.Value;
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Servers_CreateOrUpdateServer("local-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        PipelineStage stage(string name, bool autoPromote)
        {
            DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name + "-" + suffix);
            var target = new PipelineStageTarget { ScriptId = "DeployPlan", EnvironmentName = name + "-" + suffix, DefaultServerContext = DefaultTargetServerContext.Specific, ServerNames = ["local-" + suffix] };
            return new PipelineStage { Name = name, AutoPromote = autoPromote, Targets = [target] };
        }
        var pipeline = new Pipeline { Name = "Deploy", Stages = [stage("Integration", true), stage("Production", false)] };
        if (productionWindow != null)
            pipeline.Stages[1].Gate.DeploymentWindows = [productionWindow];
        edit?.Invoke(pipeline);
        var appId = DB.Applications_CreateApplication("dep-" + suffix);
        var raftId = DB.Rafts_GetRafts().Single(r => r.Raft_Name == "Default").Raft_Id;
        DB.Rafts_CreateOrUpdateRaftItem(raftId, (int)RaftItemType.Pipeline, "Deploy", null, null, PrivobexLib.UTF8Encoding.GetBytes(pipeline.ToJson()), appId);
        DB.Rafts_CreateOrUpdateRaftItem(raftId, (int)RaftItemType.Plan, "DeployPlan", null, null, PrivobexLib.UTF8Encoding.GetBytes(plan), appId);
        DB.Releases_CreateOrUpdateRelease(appId, "3.0", "Deploy", null);
        return (suffix, appId.Value);
    }

    /// <summary>An application with a plan and a build, and an execution of the plan queued for the build, as the web application does.</summary>
    private static int QueueBuild(string plan)
    {
        _ = database.Value;
        var appId = DB.Applications_CreateApplication("svc-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        var raftId = DB.Rafts_GetRafts().Single(r => r.Raft_Name == "Default").Raft_Id;
        DB.Rafts_CreateOrUpdateRaftItem(raftId, (int)RaftItemType.Plan, "Build", null, null, PrivobexLib.UTF8Encoding.GetBytes(plan), appId);
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", null, null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, releaseId, null, [], null, null, null);
        return new DB.Context().Executions_CreateBuildExecution<DeploymentVariableEntry>(buildId, "Build", null, null, [], null, null).Value;
    }

    private static async Task<Data.Tables.Executions_Extended> RunServiceUntilCompleteAsync(int executionId)
        => await RunServiceUntilCompleteAsync(() => executionId);

    /// <summary>Runs the service until the execution the function names (once it names one) completes.</summary>
    private static async Task<Data.Tables.Executions_Extended> RunServiceUntilCompleteAsync(Func<int?> executionId)
    {
        var host = new ServiceHost(TimeSpan.FromMilliseconds(200));
        await host.StartAsync();
        try
        {
            var timeout = Stopwatch.StartNew();
            while (timeout.Elapsed < TimeSpan.FromSeconds(60))
            {
                var execution = executionId() is int id ? DB.Executions_GetExecution(id) : null;
                if (execution?.ExecutionRunState_Code == "C")
                    return execution;
                await Task.Delay(100);
            }
            throw new TimeoutException("The execution did not complete.");
        }
        finally
        {
            await host.StopAsync();
        }
    }

    private static List<string> LogTexts(int executionId)
        => DB.Executions_GetLogEntries(executionId, null, null, YNIndicator.No).Select(e => PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text)).ToList();

    private static string CreateDatabase()
    {
        var server = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("BUILDMASTER_POSTGRES_CONNECTION_STRING")
            ?? throw new InvalidOperationException("BUILDMASTER_POSTGRES_CONNECTION_STRING is not set (tests/run sets it)."));
        var name = "buildmaster_service_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Privobex.BuildMaster/sql/create-database.sh"));
        var start = new ProcessStartInfo("bash", $"\"{script}\" {name}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        start.EnvironmentVariables["PGHOST"] = server.Host;
        start.EnvironmentVariables["PGPORT"] = server.Port.ToString();
        start.EnvironmentVariables["PGUSER"] = server.Username;
        using (var process = Process.Start(start))
        {
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
                throw new InvalidOperationException("create-database.sh failed: " + error);
        }

        server.Database = name;
        Environment.SetEnvironmentVariable("BUILDMASTER_POSTGRES_CONNECTION_STRING", server.ConnectionString);
        SharedConfig.Initialize(force: true);
        ExtensionsManager.SetEnvironmentConfiguration(null, Path.Combine(Path.GetTempPath(), "buildmaster-service-tests"), AppDomain.CurrentDomain.BaseDirectory);
        return name;
    }

    /// <summary>The release deployed listener writes its mail from its templates (embedded next to its type).</summary>
    [Fact]
    public async Task ReleaseDeployedListenerMailsFromItsTemplates()
    {
        var appId = DB.Applications_CreateApplication("sweep-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        DB.Releases_CreateOrUpdateRelease(appId, "4.2", null, null);
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "4.2").Release_Id, null, [], null, null, null);
        DB.Builds_PromoteBuild(buildId, "deployed", YNIndicator.No, "Production");
        var listener = new ReleaseDeployedEventListener { EmailAddresses = ["ops@test.local"] };
        DB.EventListeners_CreateOrUpdateEventListener("Release deployed", Persistence.SerializeToPersistedObjectXml(listener), "Admin", YNIndicator.Yes, string.Join(",", listener.GetEventTypes()), appId.ToString(), "", "", "|||");
        var received = ReceiveOneMail(out var smtp);

        DB.Events_RaiseEvent(ReleaseDeployedEvent.EventCode, appId, "4.2");
        await new EventListenerDispatcher(TimeSpan.FromSeconds(1)).RunAsync(CancellationToken.None);

        Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "no mail was sent");
        smtp.Stop();
        Assert.Contains("release 4.2 has been deployed to Production", received.Result);
    }

    /// <summary>An approval added to a build (as the build page's manual approvals add it) raises the event the approval received listener
    /// filtered to the approval's stage mails on.</summary>
    [Fact]
    public async Task ApprovalAddedToABuildIsMailedByTheApprovalReceivedListenerOfItsStage()
    {
        var (suffix, appId) = CreateDeployableApplication("Log-Information \"Deployed\";");
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, DB.Releases_GetReleaseSlim(appId, "3.0").Release_Id, null, [], "Deploy", null, null).Value;
        var listener = new ApprovalReceivedEventListener { EmailAddresses = ["ops@test.local"] };
        DB.EventListeners_CreateOrUpdateEventListener("Approval received", Persistence.SerializeToPersistedObjectXml(listener), "Admin", YNIndicator.Yes, string.Join(",", listener.GetEventTypes()), appId.ToString(), "", "Production", "|||");
        var received = ReceiveOneMail(out var smtp);

        DB.Promotions_AddApproval(buildId, "Production", 0, "MW", "Admin", "sign-off", null);
        await new EventListenerDispatcher(TimeSpan.FromSeconds(1)).RunAsync(CancellationToken.None);

        Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "no mail was sent");
        smtp.Stop();
        Assert.Contains($"Subject: Approval Received for Production - dep-{suffix} Release 3.0, Build 1", received.Result);
    }

    /// <summary>The SMTP settings pointed at a listener of the test's own, and the first mail it receives.</summary>
    private static Task<string> ReceiveOneMail(out TcpListener smtp)
    {
        smtp = new TcpListener(IPAddress.Loopback, 0);
        smtp.Start();
        BuildMasterConfig.Smtp.Host = "127.0.0.1";
        BuildMasterConfig.Smtp.Port = ((IPEndPoint)smtp.LocalEndpoint).Port;
        BuildMasterConfig.Smtp.FromAddress = "buildmaster@test.local";
        return ReceiveOneAsync(smtp);
    }

    private static async Task<string> ReceiveOneAsync(TcpListener smtp)
    {
        using var client = await smtp.AcceptTcpClientAsync();
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        var text = new StringBuilder();
        writer.WriteLine("220 test");
        string line;
        while ((line = await reader.ReadLineAsync()) != null && !line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
            writer.WriteLine("250 ok");
        writer.WriteLine("354 go on");
        while ((line = await reader.ReadLineAsync()) != null && line != ".")
            text.AppendLine(line);
        writer.WriteLine("250 ok");
        return text.ToString();
    }
}
