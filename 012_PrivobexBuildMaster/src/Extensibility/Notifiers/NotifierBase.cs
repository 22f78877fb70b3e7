namespace Privobex.BuildMaster.Extensibility.Notifiers;

/// <summary>
/// A notifier of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class NotifierBase : IExtensible
{
}
