using System.Reflection;
using Privobex.BuildMaster.Events;
using Privobex.Diagnostics;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Extensibility.EventListeners;

/// <summary>
/// An event listener: told of the events whose codes it names, it does its work and logs what
/// happened. Its settings are its persisted properties; the owner comes from its stored row.
/// </summary>
public abstract class EventListenerBase : ILogSink
{
    /// <summary>Raised for each message the listener logs.</summary>
    public event EventHandler<LogMessageEventArgs> MessageLogged;

    /// <summary>The user who owns the listener (from its stored row).</summary>
    public string OwnerUsername { get; set; }

    /// <summary>The codes of the events this listener is told of.</summary>
    public abstract IEnumerable<string> GetEventTypes();

    public abstract Task EventOccurredAsync(BuildMasterEvent eventDetails);

    /// <summary>
    /// What the listener does, in a sentence, for lists of listeners; a listener that says nothing
    /// of its own is named by its display name.
    /// </summary>
    public virtual RichDescription GetCustomDescription() => new(this.GetType().GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? this.GetType().Name);

    public void Log(IMessage message)
    {
        if (message == null)
            return;

        this.MessageLogged?.Invoke(this, message as LogMessageEventArgs ?? new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    }

    /// <summary>
    /// The codes of the events a listener type can be told of: the one event of a listener
    /// written for a single event type, otherwise every event.
    /// </summary>
    public static IEnumerable<string> GetEventTypesSupported(Type listenerType)
    {
        if (listenerType == null)
            throw new ArgumentNullException(nameof(listenerType));

        for (var t = listenerType; t != null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericArguments() is [var eventType] && typeof(BuildMasterEvent).IsAssignableFrom(eventType))
                return [eventType.GetCustomAttribute<EventPropertiesAttribute>()?.EventCode];
        }

        return BuildMasterEvent.GetBuildMasterEvents().Select(e => e.EventCode);
    }
}
