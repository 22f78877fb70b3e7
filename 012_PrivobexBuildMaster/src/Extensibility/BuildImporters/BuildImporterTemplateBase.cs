namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// The stored template a build importer is made from.
/// </summary>
public abstract class BuildImporterTemplateBase : IExtensible
{
}
