/*
 * Buffers every message sent through any messenger instance into per-subscriber queues held in
 * static, process-wide state, so a caller holding an id from CreateSubscription can later drain
 * what arrived. Each GetMessages call empties that queue and refreshes its last-used time. Message
 * delivers only to subscriptions whose last-used time is under five minutes old and discards the
 * rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Diagnostics;

public sealed partial class SubscriptionMessenger : IMessenger
{
    /// <summary>
    /// Static, so every instance shares one subscriber set.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, Subscription> subscriptions = new();
    private static readonly TimeSpan TimeoutPeriod = new(0, 5, 0);

    public static Guid CreateSubscription()
    {
        var id = Guid.NewGuid();
        subscriptions[id] = new Subscription();
        return id;
    }
    /// <summary>
    /// An unknown or expired id yields an empty array rather than an error.
    /// </summary>
    public static IMessage[] GetMessages(in Guid subscriptionId) => subscriptions.TryGetValue(subscriptionId, out var subscription) ? subscription.ReadMessages() : [];

    public void Message(IMessage message)
    {
        if (!subscriptions.IsEmpty)
        {
            List<Guid> removeUs = null;
            var now = DateTime.UtcNow;

            foreach (var sub in subscriptions)
            {
                // Example: last used 4:59 ago still receives the message; at exactly 5:00 it is
                // dropped.
                if (now.Subtract(sub.Value.LastUsed) < TimeoutPeriod)
                {
                    sub.Value.RecordMessage(message);
                }
                else
                {
                    // The list is created only once something has expired.
                    removeUs ??= [];
                    removeUs.Add(sub.Key);
                }
            }

            if (removeUs != null)
            {
                foreach (var id in removeUs)
                    subscriptions.TryRemove(id, out _);
            }
        }
    }

    private sealed partial class Subscription
    {
        public void RecordMessage(IMessage message)
        {
            lock (this.messages)
                this.messages.Add(message);
        }
        /// <summary>
        /// Copying and clearing under the same lock as RecordMessage means no message is lost or
        /// returned twice.
        /// </summary>
        public IMessage[] ReadMessages()
        {
            lock (this.messages)
            {
                this.LastUsed = DateTime.UtcNow;
                var messages = this.messages.ToArray();
                this.messages.Clear();
                return messages;
            }
        }
    }
}
