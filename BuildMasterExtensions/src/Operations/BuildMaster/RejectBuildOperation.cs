/*
 * Rejects one build of an active release within a database transaction. It first requires
 * non-blank application, release and build values. It then resolves the application from a cache
 * and loads the release and build through the database context. Deployed builds are refused, and
 * an already-rejected build returns early, logged as an error or as information depending on
 * FailIfAlreadyRejected. Otherwise the build is rejected with trimmed notes and the transaction is
 * committed.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Operations;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

[ScriptNamespace("BuildMaster", PreferUnqualified = true)]
[ScriptAlias("Reject-Build")]
[DisplayName("Reject Build")]
[Description("Rejects a BuildMaster build.")]
[Tag("buildmaster")]
[Tag("builds")]
[Example("Reject-Build $BuildToReject;")]
[DefaultProperty(nameof(BuildNumber))]
public sealed class RejectBuildOperation : ExecuteOperation
{

    [ScriptAlias("Application")]
    [DisplayName("In application")]
    [DefaultValue("$ApplicationName")]
    public string ApplicationName { get; set; }
    [ScriptAlias("ReleaseNumber")]
    [DisplayName("With release")]
    [DefaultValue("$ReleaseNumber")]
    public string ReleaseNumber { get; set; }
    [Required]
    [ScriptAlias("BuildNumber")]
    [DisplayName("Build number")]
    public string BuildNumber { get; set; }

    /// <summary>
    /// When false, rejecting an already-rejected build only logs information and the operation
    /// succeeds.
    /// </summary>
    [ScriptAlias("FailIfAlreadyRejected")]
    [DisplayName("Fail if build is already rejected")]
    [PlaceholderText("false")]
    public bool FailIfAlreadyRejected { get; set; }

    [ScriptAlias("RejectionNotes")]
    [DisplayName("Rejection notes")]
    [PlaceholderText("unspecified")]
    public string RejectionNotes { get; set; }


    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // Checked in this order, so only the first missing value is reported; defaults that expand
        // to blank text also fail here.
        if (string.IsNullOrWhiteSpace(this.ApplicationName))
            throw new ExecutionFailureException("Missing required argument \"Application\".");
        else if (string.IsNullOrWhiteSpace(this.ReleaseNumber))
            throw new ExecutionFailureException("Missing required argument \"ReleaseNumber\".");
        else if (string.IsNullOrWhiteSpace(this.BuildNumber))
            throw new ExecutionFailureException("Missing required argument \"BuildNumber\".");

        using var db = new Privobex.BuildMaster.Data.DB.Context();
        // CommitTransaction is reached only on the success path; every throw and the early return
        // leave without committing.
        db.BeginTransaction();

        // The application comes from a cache rather than through the transaction's database
        // context.
        var application = ApplicationCache.GetApplication(this.ApplicationName);
        if (application == null)
            throw new ExecutionFailureException($"Application \"{this.ApplicationName}\" not found.");
        if (!application.Active_Indicator)
            throw new ExecutionFailureException($"Application \"{this.ApplicationName}\" is inactive.");

        var release = await db.Releases_GetReleaseSlimAsync(application.Application_Id, ReleaseNumber);
        if (release == null)
        {
            throw new ExecutionFailureException($"Release {this.ReleaseNumber} of application \"{application.Application_Name}\" not found.");
        }
        else if (release.ReleaseStatus_Name != "Active")
        {
            throw new ExecutionFailureException($"Release {this.ReleaseNumber} of application \"{application.Application_Name}\" is not active (status is {ReleaseStatus.GetName(release.ReleaseStatus_Name)}).");
        }

        // Uses the release number returned by the database rather than the raw argument.
        var build = await db.Builds_GetBuildAsync(application.Application_Id, release.Release_Number, this.BuildNumber);
        if (build == null)
        {
            throw new ExecutionFailureException($"Build {this.BuildNumber} of release {this.ReleaseNumber} of application \"{application.Application_Name}\" not found.");
        }
        else if (build.BuildStatus_Name == "Deployed")
        {
            throw new ExecutionFailureException($"Build {this.BuildNumber} of release {this.ReleaseNumber} of application \"{application.Application_Name}\" is marked as deployed. Cannot reject a deployed build.");
        }
        else if (build.BuildStatus_Name == "Rejected")
        {
            // Returns without committing; no changes have been made at this point.
            this.Log(this.FailIfAlreadyRejected ? MessageLevel.Error : MessageLevel.Information, $"Build {this.BuildNumber} of release {this.ReleaseNumber} of application \"{application.Application_Name}\" has already been rejected.");
            return;
        }

        this.LogInformation($"Rejecting build {this.BuildNumber} of release {this.ReleaseNumber} of application \"{application.Application_Name}\"...");
        // Notes are trimmed before being passed to the reject call, which runs on the same
        // database context as the lookups.
        await BuildModel.RejectAsync(build, AH.NullIf(this.RejectionNotes?.Trim(), string.Empty), db).ConfigureAwait(false);
        this.LogDebug("Build rejected.");

        // Commits only after the reject call has completed without throwing.
        db.CommitTransaction();
    }

    /// <summary>
    /// Builds a two-part display text from the configured values, for example "Reject build 5" plus
    /// " in release 1.2 of MyApp", with each value highlighted.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        return new ExtendedRichDescription(
            new RichDescription("Reject build ", new Hilite(config[nameof(this.BuildNumber)])),
            new RichDescription(" in release ", new Hilite(config[nameof(this.ReleaseNumber)]), " of ",  new Hilite(config[nameof(this.ApplicationName)]))
        );
    }
}
