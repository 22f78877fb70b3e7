/*
 * A singleton ProxyManagerBase for providers whose invoke target is always the provider itself.
 * AgentImplementation exposes Instance's Open, Invoke and Release as static methods that
 * AgentProviderProxyFactory wraps in delegates for its agent.
 */
using System;
using Privobex.BuildMaster.Extensibility.Providers;
using System.Reflection;

namespace Privobex.BuildMaster.Proxies
{
    public sealed class ProviderProxyManager : ProxyManagerBase<ProviderBase>
    {
        public static readonly ProviderProxyManager Instance = new ProviderProxyManager();

        private ProviderProxyManager()
        {
        }

        public static class AgentImplementation
        {
            public static Guid Open(ProviderBase provider)
            {
                return Instance.RemoteOpen(provider);
            }
            public static object Invoke(Guid handle, System.RuntimeMethodHandle method, object[] args)
            {
                // Rebuilds the MethodBase from the handle carried across to this side.
                return Instance.RemoteInvoke(handle, MethodBase.GetMethodFromHandle(method), args);
            }
            public static void Release(Guid handle)
            {
                Instance.RemoteRelease(handle);
            }
        }

        protected override object RemoteGetInvokeTarget(ProviderBase instance, MethodBase method)
        {
            return instance;
        }
    }
}
