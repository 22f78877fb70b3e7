using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines;

namespace Privobex.BuildMaster;

public static partial class API
{
    /// <summary>
    /// The older pipelines, addressed by their id in the Pipelines table.
    /// </summary>
    public static partial class Pipelines
    {
        /// <summary>Sets the pipeline's variable, or the stage's when a stage name is given.</summary>
        public static void CreateOrUpdateVariable(int pipelineId, string variableName, VariableValueJsonModel value, string? stageName = null)
            => UpdateVariables(pipelineId, stageName, v => v[variableName] = value);
        /// <summary>Removes the pipeline's variable, or the stage's when a stage name is given.</summary>
        public static void DeleteVariable(int pipelineId, string variableName, string? stageName = null)
            => UpdateVariables(pipelineId, stageName, v => v.Remove(variableName));

        /// <summary>
        /// Changes the Variables element (a JSON object in its text) of the pipeline's or the stage's
        /// Properties in the stored XML, so everything else in it stays as it was saved.
        /// </summary>
        private static void UpdateVariables(int pipelineId, string? stageName, Action<IDictionary<string, VariableValueJsonModel>> update)
        {
            var pipeline = DB.Pipelines_GetPipeline(pipelineId) ?? throw new ArgumentException($"Pipeline {pipelineId} does not exist.");
            var doc = XDocument.Parse(pipeline.Pipeline_Configuration);

            var properties = doc.Root!.Element("Properties");
            if (properties == null)
                doc.Root.Add(properties = new XElement("Properties"));
            if (!string.IsNullOrEmpty(stageName))
            {
                properties = properties.Element("Stages")?.Elements().Select(s => s.Element("Properties"))
                    .FirstOrDefault(p => string.Equals((string?)p?.Attribute("Name"), stageName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException($"Pipeline {pipelineId} has no stage {stageName}.");
            }

            var element = properties.Element("Variables");
            if (element == null)
                properties.Add(element = new XElement("Variables"));

            var serializer = new VariableValueJsonModelSerializer();
            var variables = (IDictionary<string, VariableValueJsonModel>)serializer.Deserialize(element);
            update(variables);
            element.Value = (string)serializer.Serialize(variables);

            DB.Pipelines_UpdatePipelineConfiguration(pipelineId, doc.Root.ToString(SaveOptions.DisableFormatting));
        }
    }
}
