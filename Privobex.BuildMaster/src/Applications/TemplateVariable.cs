using System.Collections.Generic;
using Newtonsoft.Json;
using Privobex.Extensibility.VariableTemplates;

namespace Privobex.BuildMaster.Applications;

/// <summary>
/// A variable a pipeline or release template declares, prompted for when a release, build or
/// deployment is created.
/// </summary>
public sealed class TemplateVariable
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? InitialValue { get; set; }
    /// <summary>
    /// Only the constant type exists in this product's stand-ins, and it carries no state, so it is
    /// not written to a stored pipeline.
    /// </summary>
    [JsonIgnore]
    public VariableTemplateType Type { get; set; } = VariableTemplateType.Constant;
    public bool Required { get; set; }
    public bool Sensitive { get; set; }
    public bool ListRestrict { get; set; }
    public bool ListMultiple { get; set; }
    public string[] ListValues { get; set; } = [];
    public string? ListSourceXml { get; set; }
    public TemplateVariableUsage Usage { get; set; }
    public List<string> PipelineStageNames { get; set; } = [];
}
