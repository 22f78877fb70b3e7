namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// A build importer of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class BuildImporterBase : IExtensible
{
}
