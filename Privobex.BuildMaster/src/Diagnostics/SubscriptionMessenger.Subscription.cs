using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Diagnostics;

public sealed partial class SubscriptionMessenger
{
    private sealed partial class Subscription
    {
        /// <summary>Messages recorded since the last read.</summary>
        private readonly List<IMessage> messages = [];

        /// <summary>When the subscription was created or last read.</summary>
        public DateTime LastUsed { get; private set; } = DateTime.UtcNow;
    }
}
