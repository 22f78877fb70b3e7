/*
 * Captures a script asset's name, last change and full script text from a repository item for
 * export.
 */
using Privobex.Extensibility.RaftRepositories;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedScriptAsset
{
    public ExportedScriptAsset()
    {
    }
    public ExportedScriptAsset(RaftItem2 s)
    {
        this.Name = s.ItemName;
        this.ModifiedBy = s.ModifiedByUser;
        this.ModifiedOn = s.LastWriteTime;
        // ReadAllText pulls the entire script body into the export, not a reference to it.
        this.Script = s.ReadAllText();
    }
    public string Name { get; set; }
    public string ModifiedBy { get; set; }
    public DateTimeOffset ModifiedOn { get; set; }
    public string Script { get; set; }
}
