/*
 * Opens a pull or merge request through a Git service repository resource and records its id.
 * ExecuteAsync checks the source branch, target branch and title, then fetches the secure resource
 * named by ResourceName. That resource must be a GitServiceRepository. The method calls its
 * CreatePullRequestAsync and stores the returned id in the PullRequestId output. If the context's
 * build is found, the id is also saved into the build configuration as GitLastPullReqId and
 * persisted as XML. GetDescription falls back to "the build's repository." when no resource name
 * is configured.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Git;

/// <summary>
/// Creates a pull/merge request in a Git repository.
/// </summary>
[Tag("Git")]
[ScriptAlias("Create-PullRequest")]
[ScriptNamespace("Git", PreferUnqualified = false)]
[DisplayName("Create Pull Request")]
[Description("Creates a pull/merge request in a git repository.")]
public sealed class CreatePullRequestOperation : GitServiceOperation
{
    [Required]
    [ScriptAlias("Title")]
    public string? Title { get; set; }

    /// <summary>
    /// Not marked Required because it has a default. An empty result is caught by the explicit
    /// check in ExecuteAsync.
    /// </summary>
    [DefaultValue("$Branch")]
    [ScriptAlias("Source")]
    [DisplayName("Source branch")]
    public string? SourceBranch { get; set; }

    [Required]
    [ScriptAlias("Target")]
    [DisplayName("Target branch")]
    public string? TargetBranch { get; set; }

    [ScriptAlias("Description")]
    [FieldEditMode(FieldEditMode.Multiline)]
    [PlaceholderText("optional")]
    public string? Description { get; set; }

    /// <summary>
    /// Set during ExecuteAsync; as an output it becomes available to the script afterwards.
    /// </summary>
    [Output]
    [ScriptAlias("Id")]
    [Category("Advanced")]
    [DisplayName("Request Id")]
    [Description("The id of the created pull request will be stored in this runtime variable.")]
    public string? PullRequestId { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // Checked in the order source, target, title. The first empty one throws with its script
        // alias in the message.
        if (string.IsNullOrEmpty(this.SourceBranch))
            throw new ExecutionFailureException("Missing required argument: Source");
        if (string.IsNullOrEmpty(this.TargetBranch))
            throw new ExecutionFailureException("Missing required argument: Target");
        if (string.IsNullOrEmpty(this.Title))
            throw new ExecutionFailureException("Missing required argument: Title");

        // A failed lookup and a resource of another type both produce the same failure message.
        if (!context.TryGetSecureResource(SecureResourceType.ServiceRepository, this.ResourceName, out var res) 
            || res is not GitServiceRepository repo)
        {
            throw new ExecutionFailureException("Missing or invalid git repository connection.");
        }

        this.LogInformation($"Creating pull request from {this.SourceBranch} to {this.TargetBranch} in {this.ResourceName}...");

        // Description may be null and is passed on unchanged.
        this.PullRequestId = await repo.CreatePullRequestAsync(context, this.SourceBranch, this.TargetBranch, this.Title, this.Description, context.CancellationToken);
        this.LogInformation($"Created pull request {this.PullRequestId}.");

        // When no build matches the id, the output variable is still set but nothing is persisted.
        var build = Data.DB.Builds_GetBuildById(((IBuildMasterContext)context).BuildId);
        if (build != null)
        {
            // Overwrites any earlier id, so the configuration keeps only the most recent pull
            // request.
            build.BuildConfiguration.GitLastPullReqId = this.PullRequestId;
            // The whole build configuration is serialized again and saved, not just the changed
            // field.
            Data.DB.Builds_SetBuildConfig(build.Build_Id, Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(build.BuildConfiguration));
        }
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config) => new(
        new RichDescription("Create Pull Request"),
        new RichDescription(
            "from ",
            new Hilite(config[nameof(SourceBranch)]),
            " to ",
            new Hilite(config[nameof(TargetBranch)]),
            " on ",
            new Hilite(AH.CoalesceString(config[nameof(ResourceName)], "the build's repository."))
        )
    );
}
