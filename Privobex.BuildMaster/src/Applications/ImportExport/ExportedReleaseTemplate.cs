/*
 * Exports a release template by item name and keeps the loaded template in Config as a JSON
 * string.
 */
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

#nullable enable

[JsonObject]
public sealed class ExportedReleaseTemplate
{
    public ExportedReleaseTemplate()
    {
    }
    public ExportedReleaseTemplate(ReleaseTemplateLoadResults t)
    {
        this.Name = t.Item.ItemName;
        // The serialized text is nested, so Config holds JSON inside JSON.
        this.Config = JsonConvert.SerializeObject(t.ReleaseTemplate);
    }

    public string? Name { get; set; }
    public string? Config { get; set; }
}
