using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// An issue of one of the application's releases as the package's issues.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedIssue
{
    public string Id { get; set; }
    public string Release { get; set; }
    public string Type { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool Closed { get; set; }
    public string Status { get; set; }
    public string Url { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public DateTimeOffset? LastSyncDate { get; set; }
}
