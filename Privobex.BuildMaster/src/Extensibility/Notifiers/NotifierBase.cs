using Privobex.BuildMaster.Events;

namespace Privobex.BuildMaster.Extensibility.Notifiers;

/// <summary>
/// A notifier of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class NotifierBase : IExtensible
{
    /// <summary>
    /// The events the notifier is sent (their codes are stored beside its configuration).
    /// </summary>
    public abstract EventPropertiesAttribute[] Events { get; }
}
