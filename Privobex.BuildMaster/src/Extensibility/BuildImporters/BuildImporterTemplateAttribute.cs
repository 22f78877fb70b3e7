namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// Names the template type a build importer is made from.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class BuildImporterTemplateAttribute(Type templateType) : Attribute
{
    public Type TemplateType { get; } = templateType;
}
