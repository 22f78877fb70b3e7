/*
 * Keeps IDisposable objects in a Guid-keyed table so that callers refer to them by handle.
 * RemoteOpen registers an object, RemoteInvoke calls a method on it by reflection against the
 * target the subclass picks, and RemoteRelease removes and disposes it. Each entry records when it
 * went idle, and a 60-second timer, present only while the table has entries, disposes entries
 * idle for five minutes. Table changes and IdleSince updates happen under the table's lock, while
 * method calls and Dispose run outside it.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.BuildMaster.Proxies
{
    public abstract class ProxyManagerBase<TProxied> where TProxied : class,IDisposable
    {
        private static readonly TimeSpan IdleTimeout = new TimeSpan(0, 5, 0);

        private Dictionary<Guid, ActiveProxy> activeProxies = new Dictionary<Guid, ActiveProxy>();
        private Timer cleanupTimer;

        protected ProxyManagerBase()
        {
        }

        public Guid RemoteOpen(TProxied instance)
        {
            lock (activeProxies)
            {
                var handle = Guid.NewGuid();
                activeProxies.Add(handle, new ActiveProxy(instance, handle));

                // Count == 1 means the table was just empty, so the timer starts only on that
                // transition.
                if (activeProxies.Count == 1)
                    cleanupTimer = new Timer(this.ScanForOrphanedProxies, null, 60000, 60000);

                return handle;
            }
        }
        public object RemoteInvoke(Guid handle, MethodBase method, object[] args)
        {
            ActiveProxy proxy;
            lock (activeProxies)
            {
                // A handle that was never opened, was released or was expired by the scan gives an
                // ArgumentException.
                if (!activeProxies.TryGetValue(handle, out proxy))
                    throw new ArgumentException("Proxied object was not found.");

                proxy.IdleSince = null;
            }

            // The subclass returns the object to call the method on, or null when it does not
            // support that method.
            var instance = RemoteGetInvokeTarget(proxy.Instance, method);
            if (instance == null)
                throw new NotSupportedException("Proxied object does not support the requested method.");

            try
            {
                return method.Invoke(instance, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so the caller sees the invoked method's own
                // exception.
                if (ex.InnerException != null)
                    throw ex.InnerException;
                else
                    throw;
            }
            finally
            {
                // Restores the idle time even after an exception, so expiry counts from the end of
                // the last call.
                lock (activeProxies)
                    proxy.IdleSince = DateTime.UtcNow;
            }
        }
        public void RemoteRelease(Guid handle)
        {
            ActiveProxy proxy;

            lock (activeProxies)
            {
                if (activeProxies.TryGetValue(handle, out proxy))
                    activeProxies.Remove(handle);

                // This check runs even for an unknown handle, which stops a timer left running on
                // an empty table.
                if (activeProxies.Count == 0 && cleanupTimer != null)
                {
                    cleanupTimer.Dispose();
                    cleanupTimer = null;
                }
            }

            // When the handle is unknown, proxy is null and nothing is disposed; exceptions from
            // Dispose are ignored.
            try
            {
                if (proxy != null)
                    proxy.Instance.Dispose();
            }
            catch
            {
            }
        }

        protected abstract object RemoteGetInvokeTarget(TProxied instance, MethodBase method);

        /// <summary>
        /// Uses the same select, remove and stop-timer steps as the agent factory's scan, with
        /// disposal outside the lock and its exceptions ignored.
        /// </summary>
        private void ScanForOrphanedProxies(object state)
        {
            List<ActiveProxy> disposableProviders;
            lock (activeProxies)
            {
                var now = DateTime.UtcNow;
                disposableProviders = activeProxies.Values
                    .Where(p => p.IdleSince.HasValue && (now - p.IdleSince.Value) >= IdleTimeout)
                    .ToList();

                foreach (var prov in disposableProviders)
                    activeProxies.Remove(prov.Handle);

                if (activeProxies.Count == 0 && cleanupTimer != null)
                {
                    cleanupTimer.Dispose();
                    cleanupTimer = null;
                }
            }

            foreach (var provider in disposableProviders)
            {
                try
                {
                    provider.Instance.Dispose();
                }
                catch
                {
                }
            }
        }

        private sealed class ActiveProxy
        {
            public ActiveProxy(TProxied instance, Guid handle)
            {
                this.Instance = instance;
                this.Handle = handle;
                this.IdleSince = DateTime.UtcNow;
            }

            public TProxied Instance { get; private set; }
            public Guid Handle { get; private set; }
            /// <summary>
            /// Null while a call is running, which exempts the entry from expiry.
            /// </summary>
            public DateTime? IdleSince { get; set; }
        }
    }
}
