using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A database change script of one of the application's releases, as database-change-scripts.json
/// holds it.
/// </summary>
[JsonObject]
public sealed class ExportedDatabaseChangeScript
{
    public string Name { get; set; }
    public string Release { get; set; }
    public string Guid { get; set; }
    public string Script { get; set; }
    public bool Active { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTimeOffset ModifiedOn { get; set; }
}
