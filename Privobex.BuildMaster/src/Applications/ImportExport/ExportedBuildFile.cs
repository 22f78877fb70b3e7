using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A build file of the application's raft as the package's build-files.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedBuildFile
{
    public string Name { get; set; }
    public string Script { get; set; }
}
