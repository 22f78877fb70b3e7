using System.Reflection;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// Places an agent where it runs and calls its services there by its handle.
/// </summary>
public interface IAgentProxyFactory
{
    Guid CreateProxy(AgentBase agent);
    bool HasService(Guid handle, Type service);
    object Invoke(Guid handle, MethodBase method, object[] args);
    void ReleaseProxy(Guid handle);
}
