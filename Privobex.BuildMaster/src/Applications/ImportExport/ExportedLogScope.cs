using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A scope of an execution's log as the package's log-scopes.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedLogScope
{
    public int ExecutionId { get; set; }
    public int Sequence { get; set; }
    public int? ParentScope { get; set; }
    public string Name { get; set; }
    public DateTimeOffset StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public int? HighestLogLevel { get; set; }
}
