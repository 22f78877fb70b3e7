using System.Linq;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Pipelines.Events;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Tests;

/// <summary>A pipeline read from its JSON keeps the older members the pages edit: the post-deployment options follow the release listeners, a stage's steps its step listeners.</summary>
public class PipelineTests
{
    private static readonly RaftItemId Id = new(RaftId.DefaultRaftId, ApplicationId.Global, RaftItemType.Pipeline, "Release");

    [Fact]
    public void DeployReleaseOption_AddsItsListenerAndUncheckedRemovesIt()
    {
        var pipeline = Pipeline.CreateFromJson(Id, "{\"Name\":\"Release\",\"PostDeploymentOptions\":{}}");
        Assert.True(pipeline.PostDeploymentOptions.DeployRelease);
        Assert.Single(pipeline.EventListeners.OfType<DeployReleaseEventListener>());

        pipeline.PostDeploymentOptions.DeployRelease = false;
        var saved = Pipeline.CreateFromJson(Id, pipeline.ToJson());

        Assert.False(saved.PostDeploymentOptions.DeployRelease);
        Assert.Empty(saved.EventListeners.OfType<DeployReleaseEventListener>());
    }

    /// <summary>A step added on the stage's page, saved and loaded again (twice), is listed for its stage once and runs as its listener; removed there, its listener goes too.</summary>
    [Fact]
    public void StageStepSavedAndLoadedIsListedForItsStage()
    {
        var pipeline = Pipeline.CreateFromJson(Id, "{\"Name\":\"Release\",\"Stages\":[{\"Name\":\"Integration\"}]}");
        var step = new SendEmailStep("ops@example.test", "Deploying", "Soon").ToPreDeploymentStep();
        pipeline.Stages[0].PreDeploymentSteps.Add(step);

        var saved = Pipeline.CreateFromJson(Id, Pipeline.CreateFromJson(Id, pipeline.ToJson()).ToJson());

        Assert.Equal([step], saved.Stages[0].PreDeploymentSteps);
        var listener = Assert.IsType<SendEmailEventListener>(Assert.Single(saved.EventListeners));
        Assert.Equal((PipelineEvent.BeforeExecution, "ops@example.test", "Integration"), (listener.Event, listener.To, listener.PipelineStageNames.Single()));
        saved.Stages[0].PreDeploymentSteps.RemoveAt(0);
        Assert.Empty(Pipeline.CreateFromJson(Id, saved.ToJson()).EventListeners);
    }

    /// <summary>Variables set on the pipeline's and the stage's page, saved and loaded again (twice), are listed there once and kept as deploy variables; deleted there, they go.</summary>
    [Fact]
    public void PipelineAndStageVariablesSavedAndLoadedAreListedOnTheirPages()
    {
        var pipeline = Pipeline.CreateFromJson(Id, "{\"Name\":\"Release\",\"Stages\":[{\"Name\":\"Integration\"}]}");
        pipeline.Variables["PipeVar"] = new("pv", false);
        pipeline.Stages[0].Variables["StageVar"] = new("sv1", false);

        var saved = Pipeline.CreateFromJson(Id, Pipeline.CreateFromJson(Id, pipeline.ToJson()).ToJson());

        Assert.Equal(("PipeVar", "pv", "StageVar", "sv1"), (saved.Variables.Single().Key, saved.Variables.Single().Value.Value, saved.Stages[0].Variables.Single().Key, saved.Stages[0].Variables.Single().Value.Value));
        Assert.Equal(["PipeVar", "StageVar"], saved.GetDeployVariables("Integration").Select(v => v.Name));
        saved.Variables.Remove("PipeVar");
        saved.Stages[0].Variables.Remove("StageVar");
        Assert.Empty(Pipeline.CreateFromJson(Id, saved.ToJson()).TemplateVariables);
    }

    /// <summary>A stage's older day/time gate, from 09:00 to 17:00, is read as a deployment window with those bounds.</summary>
    [Fact]
    public void DayTimeGateIsReadAsADeploymentWindowFromItsStartToItsEnd()
    {
        var pipeline = Pipeline.CreateFromJson(Id, "{\"Name\":\"Release\",\"Stages\":[{\"Name\":\"Production\"}]}");
        pipeline.Stages[0].Gate.AutomaticApprovals.Add(new TimeBasedPromotionRequirement { OccurAfterMinutes = 9 * 60, OccurBeforeMinutes = 17 * 60 });

        var window = Assert.Single(Pipeline.CreateFromJson(Id, pipeline.ToJson()).Stages[0].Gate.DeploymentWindows);

        Assert.Equal((TimeSpan.FromHours(9), TimeSpan.FromHours(17)), (window.Start?.TimeOfDay, window.End?.TimeOfDay));
    }
}
