/*
 * Gathers one application's data for display and upkeep: raft items, active releases, the five
 * latest active builds, build and stage executions, secure resources and configuration files are
 * each fetched lazily on first read and then kept for the life of the instance. The resource list
 * is filtered by type into Git, CI, Docker and issue-tracker views. EnsureCorrectSourcesValue uses
 * those views to recompute the application's sources flags and CI navigation text, and writes the
 * configuration back only when either has changed. ApprovalStatus separately sums up a pipeline
 * stage's user, group, automatic and automated-check requirements into overall and manual-only
 * completion checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Applications;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.CIServers;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.IssueTrackers;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensions.SecureResources;
using Privobex.Serialization;

namespace Privobex.BuildMaster.DataModels;

public sealed partial class ApplicationModel
{
    /// <summary>
    /// Data context for the queries below, either the one the caller passed or the shared default.
    /// </summary>
    private readonly Context Db;
    /// <summary>
    /// Each Lazy runs its query once, on first access of the matching property, and keeps that list
    /// for this instance, so later database changes are not seen through it.
    /// </summary>
    private readonly Lazy<IReadOnlyList<RaftItemLoadResults>> allRaftItems;
    private readonly Lazy<IReadOnlyList<Releases_Slim>> activeReleases;
    private readonly Lazy<IReadOnlyList<Builds_Extended>> recent5ActiveBuilds;
    private readonly Lazy<IReadOnlyList<BuildExecutions_Extended>> recent5BuildExecutions;
    private readonly Lazy<IReadOnlyList<PipelineStageTargetExecutions_Extended>> recent5StageExecutions;
    private readonly Lazy<IReadOnlyList<SecureResources>> resourceInfos;
    private readonly Lazy<IReadOnlyList<ConfigurationFiles_Extended>> configurationFiles;

    public ApplicationModel( ApplicationId applicationId, Context externalDbContext = null )
    {
        // The default id is rejected up front because every lazy query is keyed on it.
        if( applicationId == default )
            throw new ArgumentNullException( nameof( applicationId ) );
        this.ApplicationId = applicationId;
        this.Db = externalDbContext ?? Privobex.BuildMaster.Data.DB.Context.Default;

        // Raft items are read through RaftItems rather than Db, so a context passed to the
        // constructor does not affect them.
        this.allRaftItems = new( () => RaftItems.GetItems( this.ApplicationId, RaftItemType.Project, RaftItemType.List, RaftItemType.Role, RaftItemType.Procedure, RaftItemType.Event, RaftItemType.Template ) );
        this.activeReleases = new( () => this.Db.Releases_GetReleasesSlim( this.ApplicationId, "Active" ).ToList() );
        this.recent5ActiveBuilds = new( () => this.Db.Builds_GetBuilds( this.ApplicationId, null, "Active", 5 ).ToList() );
        this.recent5BuildExecutions = new( () => this.Db.Builds_GetBuildExecutions( this.ApplicationId, null, null, null, 5, null ).ToList() );
        this.recent5StageExecutions = new( () => this.Db.Builds_GetStageTargetExecutions( this.ApplicationId, null, null, null, null, 5, null ).ToList() );
        this.resourceInfos = new( () => this.Db.SecureResources_GetSecureResources( this.ApplicationId ).ToList() );
        this.configurationFiles = new( () => this.Db.ConfigurationFiles_GetConfigurationFiles( Application_Id: this.ApplicationId ).ConfigurationFiles_Extended.ToList() );
    }

    public ApplicationId ApplicationId { get; }
    /// <summary>
    /// Looked up in ApplicationCache on every access instead of being stored on this instance.
    /// </summary>
    public Applications_Extended Application => ApplicationCache.GetApplication( this.ApplicationId );
    public ApplicationConfiguration ApplicationConfiguration => this.Application.ApplicationConfiguration;
    public IReadOnlyList<RaftItemLoadResults> AllRaftItems => this.allRaftItems.Value;
    public IReadOnlyList<Releases_Slim> ActiveReleases => this.activeReleases.Value;
    public IReadOnlyList<Builds_Extended> Recent5ActiveBuilds => this.recent5ActiveBuilds.Value;
    public IReadOnlyList<BuildExecutions_Extended> Recent5BuildExecutions => this.recent5BuildExecutions.Value;
    public IReadOnlyList<PipelineStageTargetExecutions_Extended> Recent5StageExecutions => this.recent5StageExecutions.Value;
    public IReadOnlyList<SecureResources> ResourceInfos => this.resourceInfos.Value;
    public IReadOnlyList<ConfigurationFiles_Extended> ConfigurationFiles => this.configurationFiles.Value;

    /// <summary>
    /// These filters rerun over the cached list on each enumeration, and whichever is touched first
    /// triggers the secure-resource query.
    /// </summary>
    public IEnumerable<SecureResources> GitResources => this.ResourceInfos.Where( r => r.Resource is GitRepository );
    public IEnumerable<SecureResources> CIResources => this.ResourceInfos.Where( r => r.Resource is CIProject );
    public IEnumerable<SecureResources> DockerResources => this.ResourceInfos.Where( r => r.Resource is DockerRepository );
    public IEnumerable<SecureResources> IssueTrackers => this.ResourceInfos.Where( r => r.Resource is IssueTrackerProject );

    public void EnsureCorrectSourcesValue()
    {
        var sources = ApplicationSources.None;

        // A Git repository sets the Git flag only when SyncLocal is on, while any CI or Docker
        // resource at all sets its flag.
        if( this.GitResources.Any( r => ( (GitRepository)r.Resource ).SyncLocal ) )
            sources |= ApplicationSources.Git;

        if( this.CIResources.Any() )
            sources |= ApplicationSources.CI;

        if( this.DockerResources.Any() )
            sources |= ApplicationSources.Docker;

        // The nav text ends as null when no CI resource has a matching service, as that service's
        // name when one does, or as "CI Builds" once a name is set and another CI resource
        // follows; for example, two CI projects with known services give "CI Builds", but if the
        // first has no matching service the second one's name is used.
        string ciServerNav = null;
        foreach( var ci in this.CIResources )
        {
            if( ciServerNav != null )
            {
                ciServerNav = "CI Builds";
                break;
            }

            var ciproj = (CIProject)ci.Resource;
            // The service is picked by matching the exact runtime type of the CI project.
            var service = ExtensionsManager.GetCIServerServices().FirstOrDefault( s => s.ProjectType == ciproj.GetType() );

            if( service != null )
                ciServerNav = service.ServiceName;
        }

        // Returning when both values already match avoids an update that would change nothing.
        if( sources == this.ApplicationConfiguration.Sources && ciServerNav == this.ApplicationConfiguration.CIBuildsNavText )
            return;

        // The configuration is changed in place first, and that changed object is what gets
        // serialized into the edit call.
        this.ApplicationConfiguration.CIBuildsNavText = ciServerNav;
        this.ApplicationConfiguration.Sources = sources;
        this.Db.Applications_EditApplication(
            // this data layer's procedure names its parameters after the columns and has no template, branch or variables columns
            Application_Id: this.Application.Application_Id,
            Application_Name: this.Application.Application_Name,
            Application_Description: this.Application.Application_Description,
            ApplicationGroup_Id: this.Application.ApplicationGroup_Id,
            ApplicationConfiguration_Xml: Persistence.SerializeToPersistedObjectXml( this.ApplicationConfiguration )
        );
    }
}

/// <summary>
/// Collects one pipeline stage's requirement statuses; the first constructor leaves every list
/// empty, so each All check is true and the stage counts as fully approved.
/// </summary>
public sealed class ApprovalStatus
{
    internal ApprovalStatus( PipelineStage pipelineStage )
    {
        this.PipelineStage = pipelineStage;
        this.UserApprovals = [];
        this.GroupApprovals = [];
        this.AutomaticApprovals = [];
        this.AutomatedChecks = [];
    }

    internal ApprovalStatus(
        PipelineStage pipelineStage,
        IReadOnlyList<UserApprovalStatus> userApprovals,
        IReadOnlyList<GroupApprovalStatus> groupApprovals,
        IReadOnlyList<AutomaticApprovalStatus> automaticApprovals,
        IReadOnlyList<AutomatedChecksStatus> automatedChecks )
    {
        this.PipelineStage = pipelineStage;
        this.UserApprovals = userApprovals;
        this.GroupApprovals = groupApprovals;
        this.AutomaticApprovals = automaticApprovals;
        this.AutomatedChecks = automatedChecks;
    }

    public PipelineStage PipelineStage { get; }
    /// <summary>
    /// NotApplicable passes just like Met, and a group approval is done once its received count
    /// reaches the group's required Count.
    /// </summary>
    public bool AreAllApprovalsReceived => 
        this.UserApprovals.All( a => a.Received != null )
        && this.GroupApprovals.All( a => a.Received.Count >= a.Approval.Count )
        && this.AutomaticApprovals.All( a => a.State != PromotionRequirementState.NotMet )
        && this.AutomatedChecks.All( a => a.State != PromotionRequirementState.NotMet );

    public bool AreAllManualApprovalsReceived =>
        this.UserApprovals.All( a => a.Received != null ) && this.GroupApprovals.All( a => a.Received.Count >= a.Approval.Count );

    public int ManualApprovalsRequiredCount => this.UserApprovals.Count + this.GroupApprovals.Count;
    /// <summary>
    /// For example, two user approvals with one received plus one group needing 3 with 2 received
    /// gives 1 received out of 3 required.
    /// </summary>
    public int ManualApprovalsReceivedCount => this.UserApprovals.Count( a => a.Received != null ) + this.GroupApprovals.Count( a => a.Received.Count >= a.Approval.Count );
    public IReadOnlyList<UserApprovalStatus> UserApprovals { get; }
    public IReadOnlyList<GroupApprovalStatus> GroupApprovals { get; }
    public IReadOnlyList<AutomaticApprovalStatus> AutomaticApprovals { get; }
    public IReadOnlyList<AutomatedChecksStatus> AutomatedChecks { get; }
}
