// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Diagnostics;
using Privobex.Documentation;

namespace Privobex.Extensibility.ResourceMonitors;

/// <summary>
/// Watches a resource and reports the current state of each of its items by key; the product compares the
/// states with the last ones to raise triggers.
/// </summary>
public abstract class ResourceMonitor : ILogSink
{
    /// <summary>Raised for each message the monitor logs.</summary>
    public event EventHandler<LogMessageEventArgs> MessageLogged;

    public void Log(IMessage message)
    {
        if (message != null)
            this.MessageLogged?.Invoke(this, message as LogMessageEventArgs ?? new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    }

    protected ResourceMonitor()
    {
    }

    public abstract Type StateType { get; }
    public abstract Type ResourceType { get; }

    public abstract Task<IReadOnlyDictionary<string, ResourceMonitorState>> GetCurrentStatesAsync(IResourceMonitorContext context, CancellationToken cancellationToken);
    public abstract RichDescription GetDescription();

    /// <summary>The keys whose state is new or differs from <paramref name="previous"/>.</summary>
    public static IEnumerable<string> GetChangedKeys(IReadOnlyDictionary<string, ResourceMonitorState> previous, IReadOnlyDictionary<string, ResourceMonitorState> current)
    {
        foreach (var pair in current ?? new Dictionary<string, ResourceMonitorState>())
        {
            if (previous == null || !previous.TryGetValue(pair.Key, out var old) || !Equals(old, pair.Value))
                yield return pair.Key;
        }
    }

    protected static void LogDebug(IResourceMonitorContext context, string message) => context?.Log(MessageLevel.Debug, message);
}
