// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.Agents;

/// <summary>
/// How the server reaches a computer (local, TCP agent, SSH, ...). Services (file operations, process and job
/// executers, remote methods) are asked for by their interface.
/// </summary>
public abstract class Agent : IDisposable
{
    protected Agent()
    {
    }

    public abstract RichDescription GetDescription();

    public T GetService<T>() where T : class => this.TryGetService<T>() ?? throw new NotSupportedException("The agent does not support " + typeof(T).Name + ".");
    public async ValueTask<T> GetServiceAsync<T>() where T : class => await this.TryGetServiceAsync<T>().ConfigureAwait(false) ?? throw new NotSupportedException("The agent does not support " + typeof(T).Name + ".");
    public T TryGetService<T>() where T : class => this.GetAgentServiceInternal(typeof(T)) as T;
    public async ValueTask<T> TryGetServiceAsync<T>() where T : class => await this.GetAgentServiceInternalAsync(typeof(T)).ConfigureAwait(false) as T;

    protected abstract object GetAgentServiceInternal(Type service);
    protected virtual ValueTask<object> GetAgentServiceInternalAsync(Type service) => new ValueTask<object>(this.GetAgentServiceInternal(service));

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
    }
}
