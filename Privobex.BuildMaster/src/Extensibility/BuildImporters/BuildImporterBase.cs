using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// A build importer of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class BuildImporterBase : IExtensible
{
    /// <summary>The server the import runs on; null for the template's.</summary>
    [Persistent]
    public int? ServerId { get; set; }
    /// <summary>The deployable the imported artifact belongs to; empty for the template's.</summary>
    [Persistent]
    public string DeployableName { get; set; }
    /// <summary>The extension configuration the importer uses; null for the template's.</summary>
    [Persistent]
    public int? ExtensionConfigurerId { get; set; }
}
