using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A build artifact's metadata as the package's artifacts.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedArtifact
{
    public string ReleaseNumber { get; set; }
    public string BuildNumber { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public int? ExecutionId { get; set; }
}
