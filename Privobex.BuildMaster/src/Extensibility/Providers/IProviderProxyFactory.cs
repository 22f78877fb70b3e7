using System.Reflection;
using Privobex.BuildMaster.Extensibility.Agents;

namespace Privobex.BuildMaster.Extensibility.Providers;

/// <summary>
/// Places a provider where it runs for an agent and calls it there by its handle.
/// </summary>
public interface IProviderProxyFactory
{
    Guid CreateProxy(ProviderBase provider, AgentBase agent);
    object Invoke(Guid handle, MethodBase method, object[] args);
    void ReleaseProxy(Guid handle);
}
