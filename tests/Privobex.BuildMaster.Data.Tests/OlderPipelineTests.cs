using Npgsql;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older pipelines stored as XML in the Pipelines table and addressed by their id, as the older
/// pipeline pages change them (API.Pipelines), on the database tests/run sets up.
/// </summary>
public sealed class OlderPipelineTests
{
    [Fact]
    public void StageVariableIsSavedReadBackAndDeleted()
    {
        const string stage = "Privobex.BuildMaster.Pipelines.PipelineStage";
        var pipelineId = NewPipeline(
            "<Privobex.BuildMaster.Pipelines.Pipeline><Properties Name=\"Older\"><Stages>"
            + $"<{stage}><Properties Name=\"Integration\" /></{stage}><{stage}><Properties Name=\"Testing\" /></{stage}>"
            + "</Stages></Properties></Privobex.BuildMaster.Pipelines.Pipeline>");

        API.Pipelines.CreateOrUpdateVariable(pipelineId, "Target", new VariableValueJsonModel("qa-01", true), "testing");

#pragma warning disable CS0618 // the older pipelines keep their variables by name
        var pipeline = Pipeline.CreateFromId(pipelineId)!;
        Assert.Equal(["Integration", "Testing"], pipeline.Stages.Select(s => s.Name));
        var variable = pipeline.Stages.TryGetStage("Testing")!.Variables!["Target"];
        Assert.Equal("qa-01", variable.Value);
        Assert.True(variable.Sensitive);
        Assert.Empty(pipeline.Variables ?? new Dictionary<string, VariableValueJsonModel>());

        API.Pipelines.DeleteVariable(pipelineId, "Target", "Testing");
        Assert.Empty(Pipeline.CreateFromId(pipelineId)!.Stages.TryGetStage("Testing")!.Variables!);
#pragma warning restore CS0618
    }

    [Fact]
    public void StageUserApprovalIsReadBack()
    {
        const string stage = "Privobex.BuildMaster.Pipelines.PipelineStage";
        const string gate = "Privobex.BuildMaster.Pipelines.PipelineStageGate";
        const string approval = "Privobex.BuildMaster.Pipelines.UserApproval";
        var pipelineId = NewPipeline(
            "<Privobex.BuildMaster.Pipelines.Pipeline><Properties Name=\"Older\"><Stages>"
            + $"<{stage}><Properties Name=\"Production\"><Gate><{gate}><Properties><UserApprovals>"
            + $"<{approval}><Properties Name=\"ann\" Description=\"Signs off\" /></{approval}>"
            + $"</UserApprovals></Properties></{gate}></Gate></Properties></{stage}>"
            + "</Stages></Properties></Privobex.BuildMaster.Pipelines.Pipeline>");

        var userApproval = Assert.Single(Pipeline.CreateFromId(pipelineId)!.Stages.Single().Gate.UserApprovals);
        Assert.Equal(("ann", "Signs off"), (userApproval.Name, userApproval.Description));
    }

    [Fact]
    public void BuildImporterTemplateReplacesFirstStageTargetsAndIsReadBack()
    {
        const string stage = "Privobex.BuildMaster.Pipelines.PipelineStage";
        const string target = "Privobex.BuildMaster.Pipelines.PipelineStageTarget";
        var pipelineId = NewPipeline(
            "<Privobex.BuildMaster.Pipelines.Pipeline><Properties Name=\"Older\"><Stages>"
            + $"<{stage}><Properties Name=\"Build\"><Targets><{target}><Properties EnvironmentName=\"Integration\" /></{target}></Targets></Properties></{stage}>"
            + "</Stages></Properties></Privobex.BuildMaster.Pipelines.Pipeline>");

        API.Pipelines.SetBuildImporterTemplate(pipelineId, new TestImporterTemplate { ServerId = 1, DeployableName = "Web", Source = "builds/web" });

        var pipeline = Pipeline.CreateFromId(pipelineId)!;
        var template = Assert.IsType<TestImporterTemplate>(pipeline.GetBuildImporterTemplate());
        Assert.Equal("builds/web", template.Source);
        Assert.Equal("Web", template.DeployableName);
        Assert.Single(pipeline.Stages.First().Targets);
    }

    [Fact]
    public void PipelineCreatedInATransactionIsReadBackWithItsStagesAndTargets()
    {
        var applicationId = DB.Applications_CreateApplication("older-pipelines-" + Guid.NewGuid().ToString("N").Substring(0, 10))!.Value;
#pragma warning disable CS0618 // the older pipelines keep their post-deployment options
        var pipeline = new Pipeline
        {
            Name = "Standard",
            PostDeploymentOptions = new PipelinePostDeploymentOptions { CreateRelease = true, DeployRelease = false },
            Stages =
            {
                new PipelineStage { Name = "Build", Targets = { new PipelineStageTarget { PlanName = "Build Ext", DefaultServerContext = DefaultTargetServerContext.Specific, ServerNames = ["local"] } } },
                new PipelineStage { Name = "Deploy", Targets = { new PipelineStageTarget { PlanName = "Deploy Ext", EnvironmentName = "Integration" } } }
            }
        };

        int pipelineId;
        using (var context = new DB.Context(true))
        {
            context.BeginTransaction();
            pipelineId = API.Pipelines.WithContext(context).CreatePipeline(pipeline, applicationId, true);
            context.CommitTransaction();
        }

        var row = DB.Pipelines_GetPipeline(pipelineId);
        Assert.Equal(applicationId, row.Application_Id);
        var read = Pipeline.CreateFromTable(row)!;
        Assert.Equal("Standard", read.Name);
        Assert.Equal(["Build", "Deploy"], read.Stages.Select(s => s.Name));
        var target = read.Stages[0].Targets.Single();
        Assert.Equal(("Build Ext", DefaultTargetServerContext.Specific), (target.ScriptId, target.DefaultServerContext));
        Assert.Equal(["local"], target.ServerNames);
        Assert.Equal("Integration", read.Stages[1].Targets.Single().EnvironmentName);
        Assert.True(read.PostDeploymentOptions!.CreateRelease);
        Assert.False(read.PostDeploymentOptions.DeployRelease);
#pragma warning restore CS0618
    }

    public sealed class TestImporterTemplate : Extensibility.BuildImporters.BuildImporterTemplateBase
    {
        [Privobex.Serialization.Persistent]
        public string? Source { get; set; }
    }

    private static int NewPipeline(string xml)
    {
        using var conn = new NpgsqlConnection(SchemaContext.ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand("""INSERT INTO "Pipelines" ("Pipeline_Name", "Pipeline_Configuration") VALUES ('Older', $1::xml) RETURNING "Pipeline_Id" """, conn);
        cmd.Parameters.AddWithValue(xml);
        return (int)cmd.ExecuteScalar()!;
    }
}
