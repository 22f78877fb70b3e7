using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Pipelines;

partial class Pipeline
{
    /// <summary>
    /// The pipeline stored in a row of the Pipelines table (persisted-object XML); null for a null row.
    /// </summary>
    public static Pipeline? CreateFromTable(Data.Tables.Pipelines? pipeline)
        => pipeline == null ? null : XML.XmlPipeline.Load(new StringReader(pipeline.Pipeline_Configuration)).ToPipeline();
    /// <summary>
    /// The pipeline stored under the id in the Pipelines table; null when there is none.
    /// </summary>
    public static Pipeline? CreateFromId(int pipelineId) => CreateFromTable(DB.Pipelines_GetPipeline(pipelineId));

    /// <summary>
    /// The build importer template of the first stage's targets (the older pipelines' build
    /// import); null when none has one.
    /// </summary>
    public BuildImporterTemplateBase? GetBuildImporterTemplate()
        => this.Stages.FirstOrDefault()?.Targets.Select(t => t.BuildImporterTemplate).FirstOrDefault(t => t != null);
}
