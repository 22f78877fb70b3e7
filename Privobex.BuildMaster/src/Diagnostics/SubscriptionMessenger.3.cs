/*
 * Buffers diagnostic messages in memory for subscribers that poll by GUID. CreateSubscription
 * registers a buffer in a static dictionary shared by every messenger instance. Message copies
 * each incoming message into every live buffer, and GetMessages drains one buffer. A subscription
 * not read for five minutes is removed the next time a message arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster;
using Privobex.Diagnostics;

#nullable enable

namespace Privobex.BuildMaster.Diagnostics
{
    public sealed partial class SubscriptionMessenger : IMessenger
    {
        private static readonly ConcurrentDictionary<Guid, Subscription> subscriptions = new ConcurrentDictionary<Guid, Subscription>();
        private static readonly TimeSpan TimeoutPeriod = new TimeSpan(0, 5, 0);

        public static Guid CreateSubscription()
        {
            var identifier = Guid.NewGuid();
            // The identifier is a new GUID, so the add is not expected to collide.
            subscriptions.TryAdd(identifier, new Subscription());

            return identifier;
        }

        public static IMessage[] GetMessages(in Guid subscriptionId)
        {
            // An unknown or already expired identifier yields an empty array instead of an error.
            if (subscriptions.TryGetValue(subscriptionId, out var subscription))
                return subscription.ReadMessages();
            else
                return Array.Empty<IMessage>();
        }

        public void Message(IMessage message)
        {
            if (subscriptions.IsEmpty)
                return;

            List<Guid>? expired = null;
            var now = DateTime.UtcNow;

            // Age is measured from LastUsed, which ReadMessages refreshes, so a subscriber that
            // keeps polling never expires. Expired entries are collected first and removed after
            // the loop.
            foreach (var subscription in subscriptions)
            {
                if ((now - subscription.Value.LastUsed) >= TimeoutPeriod)
                {
                    (expired ??= new List<Guid>()).Add(subscription.Key);
                    continue;
                }

                subscription.Value.RecordMessage(message);
            }

            if (expired != null)
            {
                foreach (var expiredId in expired)
                    subscriptions.Remove(expiredId);
            }
        }

        private sealed partial class Subscription
        {
            public void RecordMessage(IMessage message)
            {
                lock (this.messages)
                {
                    this.messages.Add(message);
                }
            }
            public IMessage[] ReadMessages()
            {
                // Reading, refreshing LastUsed and clearing all happen under the same lock as
                // RecordMessage. A message arriving at the same moment therefore lands in this
                // batch or the next one and is not lost.
                lock (this.messages)
                {
                    this.LastUsed = DateTime.UtcNow;

                    var array = this.messages.ToArray();
                    this.messages.Clear();

                    return array;
                }
            }
        }
    }
}
