using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Configurers.Extension;

/// <summary>
/// An extension's own settings, shared by all its components: stored once per extension as
/// persisted-object XML, keyed by the configurer's type name.
/// </summary>
public abstract class ExtensionConfigurerBase : IExtensible
{
    /// <summary>
    /// The names of the persistent properties this profile sets (those holding a value); the others
    /// keep the component's own defaults.
    /// </summary>
    public IEnumerable<string> GetOverriddenProperties()
        => Persistence.GetPersistentProperties(this.GetType(), false).Where(p => p.GetValue(this, null) != null).Select(p => p.Name);
}
