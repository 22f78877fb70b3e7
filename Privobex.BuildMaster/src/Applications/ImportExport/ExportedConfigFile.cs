using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A configuration file of the application, with its template and environment instances and
/// their versions, as the package's config-files.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedConfigFile
{
    public string Name { get; set; }
    public string FilePath { get; set; }
    public string Description { get; set; }
    public bool Active { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTimeOffset ModifiedOn { get; set; }
    public ExportedConfigFileInstance[] Templates { get; set; } = [];
    public ExportedConfigFileInstance[] Instances { get; set; } = [];
}

[JsonObject]
public sealed class ExportedConfigFileInstance
{
    public string Name { get; set; }
    public bool Active { get; set; }
    public string Environment { get; set; }
    public string TemplateInstance { get; set; }
    public string TransformType { get; set; }
    public string EditorType { get; set; }
    public ExportedConfigFileVersion[] Versions { get; set; } = [];
}

[JsonObject]
public sealed class ExportedConfigFileVersion
{
    public int Version { get; set; }
    /// <summary>True for a version whose file was cleared; only its number is kept.</summary>
    public bool Null { get; set; }
    public string Text { get; set; }
    public string Notes { get; set; }
    public DateTimeOffset? FileDate { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }
}
