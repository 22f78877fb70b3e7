namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A stage deployment deploys a build, so the execution banners link to the build page from it.
/// </summary>
public sealed partial class PipelineStageDeploymentExecutions_Extended : IBuildData
{
    int IBuildData.Application_Id => this.Application_Id ?? 0;
}
