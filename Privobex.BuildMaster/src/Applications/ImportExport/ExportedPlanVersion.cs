/*
 * Captures one repository item's full text, version label and last change for export, or receives
 * them from JSON on import.
 */
using Privobex.Extensibility.RaftRepositories;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedPlanVersion
{
    public ExportedPlanVersion()
    {
    }
    public ExportedPlanVersion(RaftItem2 v)
    {
        this.ModifiedOn = v.LastWriteTime;
        this.ModifiedBy = v.ModifiedByUser;
        // ReadAllText loads the whole item body into this string, so each exported version holds
        // its complete text in memory.
        this.Text = v.ReadAllText();
        this.Version = v.ItemVersion;
    }

    public DateTimeOffset ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }
    public string Text { get; set; }
    public string Version { get; set; }
}
