/*
 * Loads data about one release on demand and caches it for the life of the model. Each value,
 * including the release rows, application model, issues, builds, notes, variables, change scripts,
 * the manage permission and the pipeline, is fetched on its first read and reused afterwards. The
 * public constructors differ only in how the release rows are obtained: by id, or from a slim or
 * extended row the caller already has. The private constructor sets up every lazy value that
 * depends only on the release, and all queries go to the supplied context or to Context.Default
 * when none is given.
 */
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Security;
using Privobex.Data;
using Privobex.Security;

namespace Privobex.BuildMaster.DataModels;

public sealed class ReleaseModel
{
    private readonly Context? db;
    private readonly Lazy<Releases_Slim> release;
    private readonly Lazy<Releases_Extended> releaseExtended;
    private readonly Lazy<ApplicationModel> applicationModel;
    private readonly Lazy<IReadOnlyList<Issues_Extended>> releaseIssues;
    private readonly Lazy<IReadOnlyList<Builds_Extended>> activeBuilds;
    private readonly Lazy<IReadOnlyList<Builds_Extended>> latestBuilds;
    private readonly Lazy<IReadOnlyList<ReleaseNotes_Extended>> releaseNotes;
    private readonly Lazy<Builds_Extended?> deployedBuild;
    private readonly Lazy<IReadOnlyList<ReleaseVariables>> variables;
    private readonly Lazy<IReadOnlyList<DatabaseChangeScripts_Extended>> databaseChangeScripts;
    private readonly Lazy<bool> canManage;
    private readonly Lazy<Releases_GetRelease> releaseData;
    private readonly Lazy<PipelineLoadResults> pipeline;

    public ReleaseModel(int releaseId, Context? externalDbContext = null)
        : this(externalDbContext)
    {
        this.ReleaseId = releaseId;
        // When the extended row is already loaded, the slim row is derived from it and no second
        // query runs; the lambda may refer to releaseExtended because it only runs after the next
        // line assigns it.
        this.release = new Lazy<Releases_Slim>(() => this.releaseExtended.IsValueCreated ? this.releaseExtended.Value.ToSlim() : this.Db.Releases_GetReleaseSlimById(this.ReleaseId));
        this.releaseExtended = new Lazy<Releases_Extended>(() => this.Db.Releases_GetReleaseById(this.ReleaseId));
    }
    public ReleaseModel(Releases_Slim release, Context? externalDbContext = null)
        : this(externalDbContext)
    {
        ArgumentNullException.ThrowIfNull(release);

        this.ReleaseId = release.Release_Id;
        // The supplied slim row is used as given; the extended row is still fetched by id if it is
        // ever read.
        this.release = new Lazy<Releases_Slim>(() => release);
        this.releaseExtended = new Lazy<Releases_Extended>(() => this.Db.Releases_GetReleaseById(this.ReleaseId));
    }
    public ReleaseModel(Releases_Extended release, Context? externalDbContext = null)
        : this(externalDbContext)
    {
        ArgumentNullException.ThrowIfNull(release);

        this.ReleaseId = release.Release_Id;
        this.release = new Lazy<Releases_Slim>(() => release.ToSlim());
        // Both rows come from the supplied extended row, so neither needs a query.
        this.releaseExtended = new Lazy<Releases_Extended>(() => release);
    }

    private ReleaseModel(Context? db)
    {
        // A null context is kept as null so that Db can fall back to Context.Default each time a
        // query runs.
        this.db = db;

        // The application model receives the raw context, which may be null, and not the Db
        // fallback.
        this.applicationModel = new Lazy<ApplicationModel>(() => new ApplicationModel(this.Release.Application_Id, this.db));
        this.releaseIssues = new Lazy<IReadOnlyList<Issues_Extended>>(() => this.Db.Issues_GetIssues(this.Release.Application_Id, this.Release.Release_Id).ToList());
        // Active builds use the "Active" status filter with no third argument, while latest builds
        // use no status filter and pass 5.
        this.activeBuilds = new Lazy<IReadOnlyList<Builds_Extended>>(() => this.Db.Builds_GetBuildsForRelease(this.ReleaseId, "Active", null).ToList());
        this.latestBuilds = new Lazy<IReadOnlyList<Builds_Extended>>(() => this.Db.Builds_GetBuildsForRelease(this.ReleaseId, null, 5).ToList());
        this.releaseNotes = new Lazy<IReadOnlyList<ReleaseNotes_Extended>>(() => this.Db.Releases_GetReleaseNotes(this.ReleaseId).ToList());
        // The deployed build is the first result with the "Deployed" status, or null when there is
        // none.
        this.deployedBuild = new Lazy<Builds_Extended?>(() => this.Db.Builds_GetBuildsForRelease(this.ReleaseId, "Deployed").FirstOrDefault());
        this.variables = new Lazy<IReadOnlyList<ReleaseVariables>>(() => this.Db.Variables_GetReleaseVariables(this.ReleaseId).ToList());
        this.databaseChangeScripts = new Lazy<IReadOnlyList<DatabaseChangeScripts_Extended>>(() => this.Db.DatabaseChangeScripts_GetChangeScripts(this.Release.Application_Id, this.Release.Release_Number, YNIndicator.No).ToList());
        // The permission is checked for whoever is the current user at first read, and the result
        // is cached from then on.
        this.canManage = new Lazy<bool>(() => UserContext.Current.CanPerformTask(ScopedTask.Create(BuildMasterSecuredTask.ManageRelease, ApplicationId: this.Release.Application_Id)));
        this.releaseData = new Lazy<Releases_GetRelease>(() => this.Db.Releases_GetRelease(this.Release.Application_Id, this.Release.Release_Number));
        this.pipeline = new(() => PipelineCache.GetPipeline(new(this.Release.Application_Id), this.Release.Pipeline_Name));
    }

    public int ReleaseId { get; }
    public Releases_Slim Release => this.release.Value;
    public Releases_Extended ReleaseExtended => this.releaseExtended.Value;
    public ApplicationModel ApplicationModel => this.applicationModel.Value;
    public IReadOnlyList<Issues_Extended> Issues => this.releaseIssues.Value;
    public IReadOnlyList<Builds_Extended> ActiveBuilds => this.activeBuilds.Value;
    public IReadOnlyList<Builds_Extended> LatestBuilds => this.latestBuilds.Value;
    public IReadOnlyList<ReleaseNotes_Extended> ReleaseNotes => this.releaseNotes.Value;
    public Builds_Extended? DeployedBuild => this.deployedBuild.Value;
    public IReadOnlyList<ReleaseVariables> Variables => this.variables.Value;
    public IReadOnlyList<DatabaseChangeScripts_Extended> DatabaseChangeScripts => this.databaseChangeScripts.Value;
    public bool CanManage => this.canManage.Value;
    /// <summary>
    /// Unlike the other properties, this builds a new list on every read, though the release data
    /// behind it is loaded once.
    /// </summary>
    public IReadOnlyList<ReleaseConfigurationFiles> ReleaseConfigurationFiles => this.releaseData.Value.ReleaseConfigurationFiles.ToList();

    public Pipeline Pipeline => this.pipeline.Value.Pipeline;
    public PipelineLoadResults PipelineLoadResults => this.pipeline.Value;

    private Context Db => this.db ?? Context.Default;
}
