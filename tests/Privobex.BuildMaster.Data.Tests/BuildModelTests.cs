using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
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

    private static int NewBuild()
    {
        var appId = DB.Applications_CreateApplication("bm-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        return DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null).Value;
    }
}
