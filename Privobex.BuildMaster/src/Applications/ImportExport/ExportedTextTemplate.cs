/*
 * Captures a text template's name and full text from a repository item for export.
 */
using Privobex.Extensibility.RaftRepositories;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedTextTemplate
{
    public ExportedTextTemplate()
    {
    }
    public ExportedTextTemplate(RaftItem2 t)
    {
        this.Name = t.ItemName;
        this.Text = t.ReadAllText();
    }
    public string Name { get; set; }
    public string Text { get; set; }
}
