using Newtonsoft.Json;
using Privobex.BuildMaster.DataModels;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A build of the application as the package's builds.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedBuild
{
    public string Release { get; set; }
    public string BuildNumber { get; set; }
    public int BuildSequence { get; set; }
    public string BuildStatus { get; set; }
    public string FurthestStage { get; set; }
    public string RejectionNote { get; set; }
    public string RejectedBy { get; set; }
    public DateTimeOffset? RejectedOn { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTimeOffset? ModifiedOn { get; set; }
    public BuildConfiguration Config { get; set; }
    public string GitRepo { get; set; }
    public string GitBranch { get; set; }
    public string GitCommit { get; set; }
    public string CIProject { get; set; }
    public string CIBuildId { get; set; }
    public ExportedVariable[] Variables { get; set; } = [];
}
