/*
 * Wraps a loaded pipeline for export, keeping its configuration plus who changed it last and when;
 * the empty constructor serves deserialization.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Pipelines;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedPipeline
{
    /// <summary>
    /// If imported JSON has no Active member, the initializer's true stays in place, and the
    /// attribute declares that same default to Json.NET.
    /// </summary>
    [DefaultValue(true)]
    public bool Active { get; set; } = true;
    public ExportedPipeline()
    {
    }
    public ExportedPipeline(PipelineLoadResults p)
    {
        this.Config = p.Pipeline;
        // Active is read from the pipeline itself, so it repeats Config.Active at the top level.
        this.Active = p.Pipeline.Active;
        this.ModifiedOn = p.LastWriteTime;
        this.ModifiedBy = p.ModifiedByUser;
    }

    public Pipeline Config { get; set; }
    public DateTimeOffset? ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }
}
