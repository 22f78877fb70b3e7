/*
 * Opens, invokes and releases providers either in this process or through an agent, routing on
 * whether a handle is in providerProxyAgents. A provider whose ProviderPropertiesAttribute does
 * not require a transparent proxy is registered with the local ProviderProxyManager. Any other
 * provider is opened on the agent through IRemoteMethodExecuter, and its agent is remembered under
 * the returned handle. A 60-second timer, which exists only while the map has entries, disposes
 * agents that have been idle for five minutes. The map's lock guards both the entries and their
 * IdleSince values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.Agents;

namespace Privobex.BuildMaster.Proxies
{
    public sealed class AgentProviderProxyFactory : IProviderProxyFactory
    {
        public static readonly AgentProviderProxyFactory Instance = new AgentProviderProxyFactory();
        /// <summary>
        /// With the 60-second scan period, an idle agent is dropped between five and six minutes
        /// after its last call ends.
        /// </summary>
        private static readonly TimeSpan IdleTimeout = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Holds remote handles only; local handles are never added, which is how Invoke and
        /// ReleaseProxy tell the two paths apart. It is also the lock object.
        /// </summary>
        private Dictionary<Guid, ActiveAgent> providerProxyAgents = new Dictionary<Guid, ActiveAgent>();
        private Timer cleanupTimer;

        private AgentProviderProxyFactory()
        {
        }

        public Guid CreateProxy(ProviderBase provider, AgentBase agent)
        {
            if (!provider.GetType().GetCustomAttribute<ProviderPropertiesAttribute>().RequiresTransparentProxy)
            {
                provider.SetAgent(agent, true);
                return Proxies.ProviderProxyManager.Instance.RemoteOpen(provider);
            }

            // AgentImplementation.Open runs through the agent's executer and returns the handle
            // that the agent side registered.
            var handle = agent.GetService<IRemoteMethodExecuter>().InvokeFunc(new Func<ProviderBase, Guid>(Proxies.ProviderProxyManager.AgentImplementation.Open), provider);

            lock (this.providerProxyAgents)
            {
                // A new ActiveAgent starts idle from now, so an agent that is never invoked still
                // expires.
                this.providerProxyAgents.Add(handle, new ActiveAgent(agent));
                
                // Count == 1 means the map was just empty, so this is the only point that starts
                // the timer.
                if (this.providerProxyAgents.Count == 1)
                    this.cleanupTimer = new Timer(this.ScanForOrphanedAgents, null, 60000, 60000);
            }

            return handle;
        }
        public object Invoke(Guid handle, System.Reflection.MethodBase method, object[] args)
        {
            ActiveAgent agent;

            lock (this.providerProxyAgents)
            {
                // Clearing IdleSince while the call runs keeps the scan from disposing this agent
                // in the middle of the call.
                if (this.providerProxyAgents.TryGetValue(handle, out agent))
                    agent.IdleSince = null;
            }

            if (agent != null)
            {
                try
                {
                    return agent.Agent.GetService<IRemoteMethodExecuter>()
                        .InvokeFunc(new Func<Guid, RuntimeMethodHandle, object[], object>(Proxies.ProviderProxyManager.AgentImplementation.Invoke), handle, method.MethodHandle, args);
                }
                finally
                {
                    // Runs even when the remote call throws, so the five-minute idle clock
                    // restarts from the end of every call.
                    lock (this.providerProxyAgents)
                        agent.IdleSince = DateTime.UtcNow;
                }
            }
            else
            {
                // The handle is unknown here, so it is passed to the local manager, which throws
                // ArgumentException if that handle is unknown too.
                return Proxies.ProviderProxyManager.Instance.RemoteInvoke(handle, method, args);
            }
        }
        public void ReleaseProxy(Guid handle)
        {
            ActiveAgent agent;
            lock (this.providerProxyAgents)
            {
                if (this.providerProxyAgents.TryGetValue(handle, out agent))
                {
                    this.providerProxyAgents.Remove(handle);

                    if (this.providerProxyAgents.Count == 0 && this.cleanupTimer != null)
                    {
                        this.cleanupTimer.Dispose();
                        this.cleanupTimer = null;
                    }
                }
            }

            if (agent != null)
            {
                try
                {
                    // The agent is disposed in finally, so it is disposed even when the remote
                    // Release fails.
                    agent.Agent.GetService<IRemoteMethodExecuter>().InvokeAction(new Action<Guid>(Proxies.ProviderProxyManager.AgentImplementation.Release), handle);
                }
                finally
                {
                    agent.Agent.Dispose();
                }
            }
            else
            {
                Proxies.ProviderProxyManager.Instance.RemoteRelease(handle);
            }
        }

        /// <summary>
        /// Selects, removes and stops the timer under the lock, then disposes agents outside it and
        /// ignores their exceptions. For example, if the last call ended at t=0, a scan at t=270s
        /// keeps the agent and a scan at t=330s removes it.
        /// </summary>
        private void ScanForOrphanedAgents(object state)
        {
            List<KeyValuePair<Guid, ActiveAgent>> disposableProviders;
            lock (this.providerProxyAgents)
            {
                var now = DateTime.UtcNow;
                disposableProviders = this.providerProxyAgents
                    .Where(p => p.Value.IdleSince.HasValue && (now - p.Value.IdleSince.Value) >= IdleTimeout)
                    .ToList();

                foreach (var prov in disposableProviders)
                    this.providerProxyAgents.Remove(prov.Key);

                if (this.providerProxyAgents.Count == 0 && this.cleanupTimer != null)
                {
                    this.cleanupTimer.Dispose();
                    this.cleanupTimer = null;
                }
            }

            foreach (var prov in disposableProviders)
            {
                try
                {
                    prov.Value.Agent.Dispose();
                }
                catch
                {
                }
            }
        }

        private sealed class ActiveAgent
        {
            public ActiveAgent(AgentBase agent)
            {
                this.Agent = agent;
                this.IdleSince = DateTime.UtcNow;
            }

            public AgentBase Agent { get; private set; }
            public DateTime? IdleSince { get; set; }
        }
    }
}
