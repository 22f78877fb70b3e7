using System.Net;
using System.Net.Sockets;
using System.Text;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.EventListeners.Approvals;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Pipelines.Events;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensions.SecureResources;
using Privobex.Serialization;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// The built-in operations, functions and listeners that work on a build's deployment and its packages, run by
/// script name in plans as the service's plan host runs them: Deploy-Target, Attach-Package, $PackageProperty and
/// the e-mail listeners through Execute-BuildMasterEventListener (to an SMTP sink on 127.0.0.1).
/// </summary>
public sealed class BuildDeploymentTests : IClassFixture<ExtensionsFixture>
{
    public BuildDeploymentTests() => BuildMasterSdkConfig.Initialize();

    [Fact]
    public async Task DeployTargetQueuesTheTargetUnderItsStageExecutionWithItsVariablesAndWaitsForIt()
    {
        var (buildId, stageExecution) = NewStageDeployment(new PipelineStage { Name = "Production" });
        var completed = new List<int>();
        // the dispatcher's part: the target execution queued under this stage execution ends successfully
        API.SetRunExecuterDelegate((name, _) =>
        {
            foreach (var target in DB.Builds_GetBuildOverview(buildId).PipelineStageTargetExecutions_Extended.Where(x => x.PipelineStageDeploymentExecution_Id == stageExecution.Execution_Id))
            {
                completed.Add(target.Execution_Id);
                DB.Executions_CompleteExecution(target.Execution_Id, "S");
            }
        });
        try
        {
            var (status, log) = await RunPlanAsync(stageExecution, "set $Size = large;\nBuildMaster::Deploy-Target (Index: 0, Plan: Deploy);", ("Color", "blue"));

            Assert.Equal(ExecutionStatus.Normal, status);
            var target = DB.Executions_GetExecution(Assert.Single(completed));
            Assert.Equal("Deploy", target.Plan_Name);
            Assert.Equal(0, target.PipelineStageTarget_Index);
            Assert.Contains($"Execution #{target.Execution_Id} completed.", log);
            // the plan's starting variables and the ones it set go with the target
            Assert.Equal(["Color=blue", "Size=large"], DB.Variables_GetDeploymentVariables(target.Execution_Id).Select(v => v.Variable_Name + "=" + PrivobexLib.UTF8Encoding.GetString(v.Variable_Value)));
        }
        finally
        {
            API.SetRunExecuterDelegate(null);
        }
    }

    [Fact]
    public async Task AttachPackageRecordsTheFeedsVersionAndPackagePropertyReadsItsMetadata()
    {
        using var feed = new PackageFeed();
        var source = "feed-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        DB.SecureResources_CreateOrUpdateSecureResource(source, null, null, "G", Persistence.SerializeToPersistedObjectXml(new UniversalPackageSource { ApiEndpointUrl = feed.Url }), null);
        var (buildId, stageExecution) = NewStageDeployment(new PipelineStage { Name = "Production" });

        var (status, log) = await RunPlanAsync(stageExecution, $"Attach-Package (Name: lib, Version: 1.2.0, Source: {source});\nLog-Information \"title: $PackageProperty(lib, title)\";");

        Assert.Equal(ExecutionStatus.Normal, status);
        var package = Assert.Single(DB.Packages_GetPackages(buildId));
        Assert.Equal(("lib", "1.2.0", source), (package.Package_Name, package.Version_Text, package.PackageSource_Name));
        Assert.Contains("Package lib version 1.2.0 attached to build.", log);
        Assert.Contains("title: The Library", log);
    }

    [Fact]
    public async Task ApprovalRequiredListenerMailsWhileTheNextStagesApprovalIsOutstanding()
    {
        var next = new PipelineStage { Name = "Production", Gate = new PipelineStageGate { UserApprovals = [new UserApproval { Name = "Admin" }] } };
        var (buildId, stageExecution) = NewStageDeployment(new PipelineStage { Name = "Testing" }, next);
        var target = DB.Builds_InitiateBuildExecution(stageExecution.Promotion_Id, "Deploy", null, null, 0, stageExecution.Execution_Id).Value;
        using var smtp = new SmtpSink();
        var listener = new ApprovalRequiredEventListener { Behavior = ApprovalRequiredEventListener.EmailBehavior.SpecifiedUsers, EmailAddresses = ["approver@test.local"] };

        var (status, log) = await RunPlanAsync(DB.Executions_GetExecution(target), "BuildMaster::Execute-BuildMasterEventListener (PersistedConfigurationXml: $Listener);", ("Listener", Persistence.SerializeToPersistedObjectXml(listener)));

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        var mail = Assert.Single(smtp.Messages);
        Assert.Contains("RCPT TO:<approver@test.local>", mail);
        Assert.Contains("Approval Required for Production", mail);
        // the build's link is the build page's (by the build's id); the body is quoted-printable
        Assert.Contains($"/applications/{stageExecution.Application_Id}/builds/build?buildId={buildId}\"", mail.Replace("=" + Environment.NewLine, "").Replace("=3D", "="));
    }

    [Fact]
    public async Task ExecutionCompletedListenerMailsAFailedDeploymentWithItsLogAttached()
    {
        var (_, stageExecution) = NewStageDeployment(new PipelineStage { Name = "Production" });
        var target = DB.Builds_InitiateBuildExecution(stageExecution.Promotion_Id, "Deploy", null, null, 0, stageExecution.Execution_Id).Value;
        using (var deployLog = ScopedExecutionLog.Create(target, "Deploy"))
            deployLog.Log(new Privobex.Diagnostics.LogMessageEventArgs(Privobex.Diagnostics.MessageLevel.Error, "disk full"));
        DB.Executions_CompleteExecution(target, "E");
        using var smtp = new SmtpSink();
        var listener = new ExecutionCompletedEventListener { EmailAddresses = ["ops@test.local"], AttachLog = ExecutionCompletedEventListener.LogAttachmentOptions.Always };

        var (status, log) = await RunPlanAsync(DB.Executions_GetExecution(target), "BuildMaster::Execute-BuildMasterEventListener (PersistedConfigurationXml: $Listener);", ("Listener", Persistence.SerializeToPersistedObjectXml(listener)));

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        var mail = Assert.Single(smtp.Messages);
        Assert.Contains("deployment to Production failed", mail);
        Assert.Contains("execution-" + target + ".log", mail);
    }

    [Fact]
    public async Task PipelineWithAnEmailStepLoadsAndTheStepMailsWhenRun()
    {
        var stage = new PipelineStage { Name = "Production" };
#pragma warning disable CS0618 // the pipeline editor's pre-deployment steps
        stage.PreDeploymentSteps = [new SendEmailStep("ops@test.local", "Deploying", "It starts now.").ToPreDeploymentStep()];
#pragma warning restore CS0618
        var pipeline = Pipeline.CreateFromJson(new(RaftId.DefaultRaftId, Privobex.BuildMaster.ApplicationId.Global, RaftItemType.Pipeline, "Mail"), new Pipeline { Name = "Mail", Stages = [stage] }.ToJson());
        var listener = Assert.Single(pipeline.EventListeners.OfType<SendEmailEventListener>());
        var (_, stageExecution) = NewStageDeployment(new PipelineStage { Name = "Production" });
        using var smtp = new SmtpSink();

        var (status, log) = await RunPlanAsync(stageExecution, listener.ToStatement().ToString());

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        var mail = Assert.Single(smtp.Messages);
        Assert.Contains("RCPT TO:<ops@test.local>", mail);
        Assert.Contains("It starts now.", mail);
    }

    [Fact]
    public async Task EmailOfOnlyASubjectIsSent()
    {
        var (_, stageExecution) = NewStageDeployment(new PipelineStage { Name = "Production" });
        using var smtp = new SmtpSink();

        var (status, log) = await RunPlanAsync(stageExecution, "Send-Email (To: ops@test.local, Subject: Nightly done);");

        Assert.True(status == ExecutionStatus.Normal, string.Join("\n", log));
        Assert.Contains("Subject: Nightly done", Assert.Single(smtp.Messages));
    }

    /// <summary>A build of a release whose pipeline has the stages, promoted to the first, and its stage deployment execution.</summary>
    private static (int BuildId, Privobex.BuildMaster.Data.Tables.Executions_Extended StageExecution) NewStageDeployment(params PipelineStage[] stages)
    {
        var appId = DB.Applications_CreateApplication("dep-" + Guid.NewGuid().ToString("N").Substring(0, 10)).Value;
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = stages }.ToJson());
        API.Releases.CreateRelease(appId, "Release", "1.0", "Spring");
        var build = BuildModel.CreateBuild(appId, "1.0", null, null, null, null);
        var promotionId = build.PromoteBuild(stages[0].Name);
        var executionId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(promotionId, null, [], null, null).Value;
        return (build.BuildId, DB.Executions_GetExecution(executionId));
    }

    /// <summary>Runs the plan in the execution with the scalar variables given, and returns its status and log.</summary>
    private static async Task<(ExecutionStatus Status, List<string> Log)> RunPlanAsync(Privobex.BuildMaster.Data.Tables.Executions_Extended execution, string plan, params (string Name, string Value)[] variables)
    {
        var compiled = Compiler.CompileText(plan);
        Assert.Empty(compiled.Errors);
        ExecutionStatus status;
        using (var log = ScopedExecutionLog.Create(execution.Execution_Id, "Plan"))
        using (var host = new PlanExecutionHost(execution, log))
        {
            host.Variables.AddRange(variables.Select(v => new RuntimeVariable(new RuntimeVariableName(v.Name, RuntimeValueType.Scalar), v.Value)));
            status = await host.RunAsync(compiled.Script, CancellationToken.None);
        }

        return (status, DB.Executions_GetLogEntries(execution.Execution_Id, null, null, YNIndicator.No).Select(e => PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text)).ToList());
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A universal package feed on 127.0.0.1 that has one package, lib 1.2.0.</summary>
    private sealed class PackageFeed : IDisposable
    {
        private readonly HttpListener listener = new();

        public PackageFeed()
        {
            this.Url = $"http://127.0.0.1:{FreePort()}/upack/feed/";
            this.listener.Prefixes.Add(this.Url);
            this.listener.Start();
            _ = this.ServeAsync();
        }

        public string Url { get; }

        private async Task ServeAsync()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await this.listener.GetContextAsync(); }
                catch (Exception) { return; }
                var found = context.Request.Url.AbsolutePath.EndsWith("/versions") && context.Request.QueryString["name"] == "lib";
                var body = Encoding.UTF8.GetBytes(found ? "[{\"group\":\"\",\"name\":\"lib\",\"version\":\"1.2.0\",\"title\":\"The Library\",\"sha1\":\"0abcff\"}]" : "[]");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => this.listener.Close();
    }

    /// <summary>An SMTP server on 127.0.0.1 that accepts every message and keeps its envelope and text; the program's SMTP settings point at it.</summary>
    private sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);
        private readonly List<string> messages = [];

        public SmtpSink()
        {
            this.listener.Start();
            BuildMasterConfig.Smtp.Host = "127.0.0.1";
            BuildMasterConfig.Smtp.Port = ((IPEndPoint)this.listener.LocalEndpoint).Port;
            BuildMasterConfig.Smtp.FromAddress = "buildmaster@test.local";
            _ = this.ServeAsync();
        }

        /// <summary>Each message's commands and text, its folded header lines unfolded.</summary>
        public IReadOnlyList<string> Messages { get { lock (this.messages) return this.messages.Select(m => m.Replace("\n ", " ").Replace("\n\t", " ")).ToList(); } }

        private async Task ServeAsync()
        {
            while (true)
            {
                TcpClient client;
                try { client = await this.listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    var message = new StringBuilder();
                    writer.WriteLine("220 test");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.AppendLine(line);
                            lock (this.messages)
                                this.messages.Add(message.ToString());
                            writer.WriteLine("250 ok");
                        }
                        else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                        {
                            message.AppendLine(line);
                            writer.WriteLine("250 ok");
                        }
                    }
                }
            }
        }

        public void Dispose() => this.listener.Stop();
    }
}
