using System.Collections.Immutable;
using Privobex.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// Must be implemented by extensions that wish to provide a direct connection to an agent.
/// </summary>
public abstract class AgentConnection : IDisposable
{
    /// <summary>
    /// Address used to reach the agent, as reported by the implementation.
    /// </summary>
    public abstract string Endpoint { get; }

    /// <summary>
    /// Called by BuildMaster to get a service from the agent.
    /// </summary>
    /// <param name="serviceType">Service to retrieve.</param>
    /// <returns>Instance of the service.</returns>
    public ValueTask<object?> TryGetServiceAsync(Type serviceType) => this.TryGetServiceInternalAsync(serviceType);
    protected abstract ValueTask<object?> TryGetServiceInternalAsync(Type serviceType);
    protected internal abstract Task InitiateRestartAsync(TimeSpan gracePeriod, CancellationToken cancellationToken);
    protected internal abstract ValueTask<bool> IsFinishedRestartingAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Standard dispose pattern; subclasses release resources in Dispose(bool), and the finalizer
    /// is suppressed because cleanup has already run.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {

    }
}
