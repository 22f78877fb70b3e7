using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.Serialization;

namespace Privobex.BuildMaster;

partial class API
{
    partial class Pipelines
    {
        /// <summary>
        /// Makes the template the build importer of the pipeline's first stage: its targets are
        /// replaced by one target holding the template (persisted-object XML), as the older
        /// pipelines kept it.
        /// </summary>
        public static void SetBuildImporterTemplate(int pipelineId, BuildImporterTemplateBase template)
        {
            var pipeline = DB.Pipelines_GetPipeline(pipelineId) ?? throw new ArgumentException($"Pipeline {pipelineId} does not exist.");
            var doc = XDocument.Parse(pipeline.Pipeline_Configuration);

            var stage = doc.Root!.Element("Properties")?.Element("Stages")?.Elements().FirstOrDefault()?.Element("Properties")
                ?? throw new InvalidOperationException($"Pipeline {pipelineId} has no stages.");

            stage.Element("Targets")?.Remove();
            stage.Add(
                new XElement("Targets",
                    new XElement("Privobex.BuildMaster.Pipelines.PipelineStageTarget",
                        new XElement("Properties",
                            new XElement("BuildImporterTemplate", Persistence.SerializeToPersistedObjectXml(template))
                        )
                    )
                )
            );

            DB.Pipelines_UpdatePipelineConfiguration(pipelineId, doc.Root.ToString(SaveOptions.DisableFormatting));
        }
    }
}
