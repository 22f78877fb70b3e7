namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// Names a build importer, describes it, and names the template type it is made from.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class BuildImporterPropertiesAttribute : ExtensionPropertiesAttribute
{
    public BuildImporterPropertiesAttribute(string name, string description, Type templateType)
        : base(name, description)
    {
        this.TemplateType = templateType;
    }

    public Type TemplateType { get; }
}
