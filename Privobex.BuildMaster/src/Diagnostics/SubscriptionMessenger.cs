/*
 * Fans each logged message out to every live subscription in one static dictionary that is shared
 * by all messenger instances. A caller gets an id from CreateSubscription and polls GetMessages,
 * which drains that subscription's buffer. Message drops subscriptions that went unread for at
 * least five minutes. For example, a poller reading every minute keeps receiving messages, while
 * one silent for six minutes is removed on the next Message call, and its later polls return an
 * empty array.
 */
using System.Collections.Concurrent;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Diagnostics;

public sealed partial class SubscriptionMessenger : IMessenger
{
    private sealed partial class Subscription
    {
        public void RecordMessage(IMessage message)
        {
            // Locks the buffer so concurrent Message calls and reads do not corrupt the list.
            lock (messages)
                messages.Add(message);
        }
        public IMessage[] ReadMessages()
        {
            lock (messages)
            {
                // Reading counts as use and restarts the five-minute expiry clock.
                this.LastUsed = DateTime.UtcNow;
                var array = messages.ToArray();
                messages.Clear();
                return array;
            }
        }
    }

    private static readonly ConcurrentDictionary<Guid, Subscription> subscriptions = new();
    private static readonly TimeSpan TimeoutPeriod = new(0, 5, 0);

    public static Guid CreateSubscription()
    {
        var subscriptionId = Guid.NewGuid();
        subscriptions[subscriptionId] = new Subscription();
        return subscriptionId;
    }
    public static IMessage[] GetMessages(in Guid subscriptionId)
    {
        // Unknown or expired ids get an empty array rather than an exception.
        if (subscriptions.TryGetValue(subscriptionId, out var subscription))
            return subscription.ReadMessages();
        return [];
    }

    public void Message(IMessage message)
    {
        // With no subscribers there is nothing to record and nothing to expire.
        if (subscriptions.IsEmpty)
            return;

        List<Guid>? toRemove = null;
        var now = DateTime.UtcNow;
        foreach (var sub in subscriptions)
        {
            if ((now - sub.Value.LastUsed) < TimeoutPeriod)
                sub.Value.RecordMessage(message);
            else
                (toRemove ??= []).Add(sub.Key);
        }
        // Removal runs after the enumeration finishes rather than during it.
        if (toRemove != null)
            foreach (var id in toRemove)
                subscriptions.TryRemove(id, out _);
    }
}
