using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.ListVariableSources;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility;

/// <summary>
/// A context made of the ids it is given. A release or build given only by id has its number read
/// from the database on first use, and a release given only by number has its id read likewise.
/// </summary>
[Serializable]
public class SimpleBuildMasterContext : IBuildMasterContext, IGenericBuildMasterContext
{
    private int? releaseId;
    private string releaseNumber;
    private string buildNumber;

    public SimpleBuildMasterContext(int? applicationGroupId = null, int? applicationId = null, int? deployableId = null, int? executionId = null, int? environmentId = null, int? serverId = null, int? promotionId = null, int? serverRoleId = null, int? releaseId = null, int? buildId = null, RaftItemId pipelineId = null, string pipelineStageName = null)
    {
        this.ApplicationGroupId = applicationGroupId;
        this.ApplicationId = applicationId;
        this.DeployableId = deployableId;
        this.ExecutionId = executionId;
        this.EnvironmentId = environmentId;
        this.ServerId = serverId;
        this.PromotionId = promotionId;
        this.ServerRoleId = serverRoleId;
        this.releaseId = releaseId;
        this.BuildId = buildId;
        this.PipelineId = pipelineId;
        this.PipelineStageName = pipelineStageName;
    }
    /// <summary>The scope without a deployable.</summary>
    public SimpleBuildMasterContext(int? applicationGroupId, int? applicationId, int? executionId, int? environmentId, int? serverId, int? promotionId, int? serverRoleId, int? releaseId, int? buildId)
        : this(applicationGroupId, applicationId, null, executionId, environmentId, serverId, promotionId, serverRoleId, releaseId, buildId)
    {
    }
    /// <summary>An application's release, given by number.</summary>
    public SimpleBuildMasterContext(int? applicationGroupId, int? applicationId, string releaseNumber)
        : this(applicationGroupId, applicationId)
    {
        this.releaseNumber = releaseNumber;
    }
    public SimpleBuildMasterContext(IBuildMasterContext context)
        : this(context?.ApplicationGroupId, context?.ApplicationId, (context as IGenericBuildMasterContext)?.DeployableId, context?.ExecutionId, context?.EnvironmentId, context?.ServerId, context?.PromotionId, context?.ServerRoleId, context?.ReleaseId, context?.BuildId, context?.PipelineId, context?.PipelineStageName)
    {
        this.CancellationToken = context?.CancellationToken ?? default;
    }
    public SimpleBuildMasterContext(IGenericBuildMasterContext context)
        : this(context?.ApplicationGroupId, context?.ApplicationId, context?.DeployableId, context?.ExecutionId, context?.EnvironmentId, context?.ServerId, context?.PromotionId, context?.ServerRoleId)
    {
        this.releaseNumber = context?.ReleaseNumber;
        this.buildNumber = context?.BuildNumber;
        this.CancellationToken = context?.CancellationToken ?? default;
        if (context is IBuildMasterContext bm)
        {
            this.releaseId = bm.ReleaseId;
            this.BuildId = bm.BuildId;
            this.PipelineId = bm.PipelineId;
            this.PipelineStageName = bm.PipelineStageName;
        }
    }
    public SimpleBuildMasterContext(IVariableFunctionContext context)
        : this(null, context?.ProjectId, null, context?.ExecutionId, context?.EnvironmentId, context?.ServerId, null, context?.ServerRoleId)
    {
        this.CancellationToken = context?.CancellationToken ?? default;
    }
    /// <summary>The application, release and build of a promotion, in its target environment.</summary>
    public SimpleBuildMasterContext(PromotionContext context)
        : this(null, context?.ApplicationId, null, null, context?.TargetEnvironmentId)
    {
        this.releaseNumber = context?.ReleaseNumber;
        this.buildNumber = context?.BuildNumber;
    }
    public SimpleBuildMasterContext(ValueEnumerationContext context)
        : this(null, context?.ApplicationId, releaseId: context?.ReleaseId, buildId: context?.BuildId, pipelineStageName: context?.PipelineStageName)
    {
        this.releaseNumber = context?.ReleaseNumber;
        this.buildNumber = context?.BuildNumber;
    }

    public int? ApplicationGroupId { get; }
    public int? ApplicationId { get; }
    public int? DeployableId { get; }
    public int? ExecutionId { get; }
    public int? EnvironmentId { get; }
    public int? ServerId { get; }
    public int? ServerRoleId { get; }
    public int? PromotionId { get; }
    public int? BuildId { get; private set; }
    public RaftItemId PipelineId { get; private set; }
    public string PipelineStageName { get; private set; }
    public CancellationToken CancellationToken { get; }
    public int? ProjectId => this.ApplicationId;

    public int? ReleaseId
    {
        get
        {
            if (this.releaseId == null && this.ApplicationId != null && !string.IsNullOrEmpty(this.releaseNumber))
                this.releaseId = DB.Releases_GetReleaseSlim(this.ApplicationId, this.releaseNumber)?.Release_Id;
            else if (this.releaseId == null && this.BuildId != null)
                this.releaseId = DB.Builds_GetBuildById(this.BuildId)?.Release_Id;
            return this.releaseId;
        }
    }
    public string ReleaseNumber
    {
        get
        {
            if (this.releaseNumber == null && this.releaseId != null)
                this.releaseNumber = DB.Releases_GetReleaseById(this.releaseId)?.Release_Number;
            else if (this.releaseNumber == null && this.BuildId != null)
                this.releaseNumber = DB.Builds_GetBuildById(this.BuildId)?.Release_Number;
            return this.releaseNumber;
        }
    }
    public string BuildNumber
    {
        get
        {
            if (this.buildNumber == null && this.BuildId != null)
                this.buildNumber = DB.Builds_GetBuildById(this.BuildId)?.Build_Number;
            return this.buildNumber;
        }
    }
}
