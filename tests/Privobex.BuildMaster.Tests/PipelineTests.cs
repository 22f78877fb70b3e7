using System.Linq;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Pipelines.Events;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Tests;

/// <summary>A pipeline read from its JSON keeps the older members the pages edit: the post-deployment options follow the release listeners.</summary>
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
}
