using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The oldest build pages' calls (CreateNewBuild, InitiateExecution): a build created by release number and,
/// as its flags say, promoted to its pipeline's first stage and deployed; that promotion deployed again by
/// build number and environment.
/// </summary>
public sealed class OldestBuildCallTests
{
    [Fact]
    public void CreatedBuildIsPromotedAndDeployedThenDeployedAgainByItsEnvironment()
    {
        var name = "ob-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name).Value;
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: name);
        var stage = new PipelineStage { Name = "Integration", Targets = [new PipelineStageTarget { EnvironmentName = name }] };
        RaftItems.WriteItem(RaftItemType.Pipeline, appId, "Release", new Pipeline { Name = "Release", Stages = [stage] }.ToJson());
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Release", null);

        var create = StoredProcs.Builds_CreateBuild(appId, "1.0", Domains.YN.Yes, Domains.YN.Yes, null, null, null, null, null);
        create.ExecuteNonQuery();
        var again = StoredProcs.Builds_InitiateBuildExecution(appId, "1.0", create.Build_Number, environmentId, null, Domains.YN.No, null, null);
        again.ExecuteNonQuery();

        var promotion = Assert.Single(DB.Builds_GetPromotions(create.Build_Id));
        Assert.Equal(("Integration", promotion.Promotion_Id), (promotion.PipelineStage_Name, create.Promotion_Id));
        Assert.Equal(promotion.Promotion_Id, again.Promotion_Id);
        Assert.Equal(promotion.Promotion_Id, DB.Builds_GetBuildExecution(again.Execution_Id).Promotion_Id);
        Assert.NotEqual(create.Execution_Id, again.Execution_Id);
        Assert.Throws<NotSupportedException>(() => StoredProcs.Builds_InitiateBuildExecution(appId, "1.0", create.Build_Number, environmentId, null, Domains.YN.Yes, null, null).ExecuteNonQuery());
    }
}
