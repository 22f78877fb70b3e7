using System.Xml.Linq;

namespace Privobex.BuildMaster.Pipelines.XML;

/// <summary>
/// Writes a pipeline as the XML that <see cref="XmlPipeline"/> reads: each element keeps its scalar
/// values as attributes of a "Properties" child and its lists and nested objects as child elements of
/// "Properties".
/// </summary>
internal static class XmlPipelineWriter
{
    public static string Write(Pipeline pipeline)
    {
#pragma warning disable CS0618 // the older pipelines keep their post-deployment options
        var options = pipeline.PostDeploymentOptions;
#pragma warning restore CS0618
        return Element(
            "Privobex.BuildMaster.Pipelines.Pipeline",
            new XAttribute[]
            {
                Attr("Name", pipeline.Name),
                Attr("Color", pipeline.Color),
                Attr("Description", pipeline.Description),
                Attr("EnforceStageSequence", pipeline.EnforceStageSequence),
                Attr("Active", pipeline.Active)
            },
            new XElement("Stages", pipeline.Stages.Select(Stage)),
            options == null ? null : new XElement(
                "PostDeploymentOptions",
                Element(
                    "Privobex.BuildMaster.Pipelines.PipelinePostDeploymentOptions",
                    new[] { Attr("CreateRelease", options.CreateRelease), Attr("CancelReleases", options.CancelReleases), Attr("DeployRelease", options.DeployRelease) }
                )
            )
        ).ToString(SaveOptions.DisableFormatting);
    }

    private static XElement Stage(PipelineStage stage) => Element(
        "Privobex.BuildMaster.Pipelines.PipelineStage",
        new[] { Attr("Name", stage.Name), Attr("Description", stage.Description), Attr("TargetExecutionMode", stage.TargetExecutionMode), Attr("AutoPromote", stage.AutoPromote) },
        new XElement("Targets", stage.Targets.Select(Target))
    );

    private static XElement Target(PipelineStageTarget target) => Element(
        "Privobex.BuildMaster.Pipelines.PipelineStageTarget",
#pragma warning disable CS0618 // the older pipelines name the plan, which the reader takes as the script
        new[] { Attr("PlanName", target.PlanName ?? target.ScriptId),
#pragma warning restore CS0618
        Attr("EnvironmentName", target.EnvironmentName), Attr("DefaultServerContext", target.DefaultServerContext) },
        new XElement("ServerNames", target.ServerNames.Select(n => new XElement("Item", n))),
        new XElement("ServerRoleNames", target.ServerRoleNames.Select(n => new XElement("Item", n)))
    );

    private static XElement Element(string typeName, IEnumerable<XAttribute?> attributes, params XElement?[] children)
        => new(typeName, new XElement("Properties", attributes.Where(a => a != null), children.Where(c => c != null)));

    private static XAttribute? Attr(string name, object? value) => value == null ? null : new XAttribute(name, value.ToString());
}
