using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// An entry of an execution's log as the package's log-entries.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedLogEntry
{
    public int ExecutionId { get; set; }
    public int Scope { get; set; }
    public int Sequence { get; set; }
    public int Level { get; set; }
    public string Text { get; set; }
    public DateTimeOffset? Date { get; set; }
}
