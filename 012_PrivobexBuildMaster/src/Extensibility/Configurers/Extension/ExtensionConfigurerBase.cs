namespace Privobex.BuildMaster.Extensibility.Configurers.Extension;

/// <summary>
/// An extension's own settings, shared by all its components: stored once per extension as
/// persisted-object XML, keyed by the configurer's type name.
/// </summary>
public abstract class ExtensionConfigurerBase : IExtensible
{
}
