/*
 * Forwards provider proxy calls to the service through ServiceUtil.Messenger, following the same
 * create, invoke and release pattern as the agent proxy factory. Creating a proxy serializes both
 * the provider and the agent it runs against, and the service returns a Guid handle. Later
 * invocations and the release refer only to that handle. Messenger failures in create and invoke
 * become CannotProxyException, and failures in release are ignored.
 */
using System;
using System.Reflection;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Proxies;
using static Privobex.BuildMaster.Util;
using Privobex.Messaging;

namespace Privobex.BuildMaster.Web.WebApplication.Proxies
{
    /// <summary>
    /// Proxies Provider invocations to the BuildMaster service.
    /// </summary>
    internal sealed class WebProviderProxyFactory : IProviderProxyFactory
    {
        /// <summary>
        /// The single shared instance; the constructor is private.
        /// </summary>
        public static readonly WebProviderProxyFactory Instance = new WebProviderProxyFactory();

        private WebProviderProxyFactory()
        {
        }

        public Guid CreateProxy(ProviderBase provider, AgentBase agent)
        {
            try
            {
                // Provider and agent are serialized separately and sent together in one message; a
                // non-Guid reply fails at the cast.
                return (Guid)ServiceUtil.Messenger.SendMessageWithResponse(new CreateProviderProxyMessage(Persistence.SerializeToPersistedObjectXml(provider), Persistence.SerializeToPersistedObjectXml(agent)));
            }
            catch (MessengerException ex)
            {
                throw new CannotProxyException(ex);
            }
        }

        public object Invoke(Guid handle, MethodBase method, object[] args)
        {
            try
            {
                // Returns the service's response object as is, with no cast or check on the
                // caller's behalf.
                return ServiceUtil.Messenger.SendMessageWithResponse(new InvokeProviderProxyMessage(handle, method.MethodHandle, args));
            }
            catch (MessengerException ex)
            {
                throw new CannotProxyException(ex);
            }
        }

        public void ReleaseProxy(Guid handle)
        {
            try
            {
                // Fire-and-forget release with all errors suppressed, so cleanup cannot fail the
                // caller.
                ServiceUtil.Messenger.SendMessage(new ReleaseProviderProxyMessage(handle));
            }
            catch
            {
            }
        }
    }
}
