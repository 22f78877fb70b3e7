using System.Reflection;
using Privobex.BuildMaster.Events;

namespace Privobex.BuildMaster.Extensibility.EventListeners;

/// <summary>An e-mail listener for one event type: told only of that event.</summary>
public abstract class EmailEventListenerBase<TEvent> : EmailEventListenerBase where TEvent : BuildMasterEvent
{
    public sealed override IEnumerable<string> GetEventTypes() => [typeof(TEvent).GetCustomAttribute<EventPropertiesAttribute>().EventCode];

    public sealed override Task EventOccurredAsync(BuildMasterEvent eventDetails) => this.EventOccurredAsync((TEvent)eventDetails);

    public abstract Task EventOccurredAsync(TEvent eventDetails);
}
