using System.Reflection;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// The stored template a build importer is made from.
/// </summary>
public abstract class BuildImporterTemplateBase : IExtensible
{
    /// <summary>The server the imports run on.</summary>
    [Persistent]
    public int? ServerId { get; set; }
    /// <summary>The deployable the imported artifacts belong to.</summary>
    [Persistent]
    public string DeployableName { get; set; }
    /// <summary>The extension configuration the importers use.</summary>
    [Persistent]
    public int? ExtensionConfigurerId { get; set; }

    /// <summary>
    /// The build importer this template makes: the loaded importer whose
    /// <see cref="BuildImporterTemplateAttribute"/> names this template's type; null when none does.
    /// </summary>
    public Type BuildImporterType => ExtensionsManager.GetComponentsByBaseClass<BuildImporterBase>()
        .Select(c => c.ComponentType)
        .FirstOrDefault(t => t.GetCustomAttribute<BuildImporterTemplateAttribute>()?.TemplateType == this.GetType());
}
