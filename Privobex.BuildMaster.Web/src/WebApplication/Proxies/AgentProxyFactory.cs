/*
 * Forwards agent proxy calls to the service through ServiceUtil.Messenger. CreateProxy sends the
 * serialized agent and gets back a Guid handle. Invoke sends that handle with the method handle
 * and arguments, and ReleaseProxy sends a one-way release message. Messenger failures in create
 * and invoke are rethrown as CannotProxyException, while failures in release are ignored.
 */
using System;
using System.Reflection;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Proxies;
using static Privobex.BuildMaster.Util;
using Privobex.Messaging;

namespace Privobex.BuildMaster.Web.WebApplication.Proxies
{
    /// <summary>
    /// Proxies Agent invocations to the BuildMaster service.
    /// </summary>
    internal sealed class AgentProxyFactory : IAgentProxyFactory
    {
        /// <summary>
        /// The one shared instance; the private constructor stops any other instance from being
        /// made.
        /// </summary>
        public static readonly AgentProxyFactory Instance = new AgentProxyFactory();

        private AgentProxyFactory()
        {
        }

        public Guid CreateProxy(AgentBase agent)
        {
            try
            {
                // The response is cast to Guid directly, so a non-Guid reply throws an
                // InvalidCastException rather than a CannotProxyException.
                return (Guid)ServiceUtil.Messenger.SendMessageWithResponse(new CreateAgentProxyMessage(Persistence.SerializeToPersistedObjectXml(agent)));
            }
            catch (MessengerException ex)
            {
                throw new CannotProxyException(ex);
            }
        }

        public bool HasService(Guid handle, Type service)
        {
            // Reports support for every handle and service type without asking the service.
            return true;
        }

        public object Invoke(Guid handle, MethodBase method, object[] args)
        {
            try
            {
                return ServiceUtil.Messenger.SendMessageWithResponse(new InvokeAgentProxyMessage(handle, method.MethodHandle, args));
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
                // Every exception is swallowed, so releasing a handle never throws, even if the
                // service is unreachable.
                ServiceUtil.Messenger.SendMessage(new ReleaseAgentProxyMessage(handle));
            }
            catch
            {
            }
        }
    }
}
