/*
 * Serializable request messages, each storing its constructor arguments in properties with private
 * setters, so their values are fixed once built. The create messages carry XML text, the invoke
 * messages carry a Guid handle, a method handle and an argument array, and the release messages
 * carry only the handle. This matches the Open, Invoke and Release signatures in
 * ProviderProxyManager.AgentImplementation.
 */
using System;
using Privobex.Messaging;

namespace Privobex.BuildMaster.Messaging
{
    /// <summary>
    /// Represents a message requesting that the agent create an agent proxy.
    /// </summary>
    [Serializable]
    public sealed class CreateAgentProxyMessage : ServiceMessageBase
    {
        public CreateAgentProxyMessage(string agentXml)
        {
            this.AgentXml = agentXml;
        }

        /// <summary>
        /// The XML text is kept exactly as passed; nothing here parses or checks it, and null is
        /// accepted.
        /// </summary>
        public string AgentXml { get; private set; }
    }
    [Serializable]
    public sealed class CreateProviderProxyMessage : ServiceMessageBase
    {
        public CreateProviderProxyMessage(string providerXml, string agentXml)
        {
            this.ProviderXml = providerXml;
            this.AgentXml = agentXml;
        }

        public string ProviderXml { get; private set; }
        public string AgentXml { get; private set; }
    }
    [Serializable]
    public sealed class GetOtterScriptExecutionStatusMessage : ServiceMessageBase
    {
        public GetOtterScriptExecutionStatusMessage(int executionId)
        {
            this.ExecutionId = executionId;
        }

        public int ExecutionId { get; private set; }
    }
    [Serializable]
    public sealed class GetExtendedPromotionRequirementStatusMessage : ServiceMessageBase
    {
        /// <summary>
        /// Null ids and null strings are stored unchanged, because the constructor does no
        /// validation.
        /// </summary>
        public GetExtendedPromotionRequirementStatusMessage(int? applicationId, string releaseNumber, string buildNumber, int? environmentId)
        {
            this.ApplicationId = applicationId;
            this.ReleaseNumber = releaseNumber;
            this.BuildNumber = buildNumber;
            this.EnvironmentId = environmentId;
        }

        public int? ApplicationId { get; private set; }
        public string ReleaseNumber { get; private set; }
        public string BuildNumber { get; private set; }
        public int? EnvironmentId { get; private set; }
    }
    [Serializable]
    public sealed class GetServersMissingNet45Message : ServiceMessageBase
    {
        /// <summary>
        /// There is no payload, so the message type alone says what is being asked.
        /// </summary>
        public GetServersMissingNet45Message()
        {
        }
    }
    /// <summary>
    /// Represents a message requesting that the agent call a method on an agent proxy.
    /// </summary>
    [Serializable]
    public sealed class InvokeAgentProxyMessage : ServiceMessageBase
    {
        /// <summary>
        /// The method travels as a RuntimeMethodHandle rather than a MethodBase;
        /// ProviderProxyManager.AgentImplementation.Invoke turns such a handle back into a
        /// MethodBase with MethodBase.GetMethodFromHandle.
        /// </summary>
        public InvokeAgentProxyMessage(Guid handle, RuntimeMethodHandle method, object[] args)
        {
            this.Handle = handle;
            this.Method = method;
            this.Arguments = args;
        }

        public Guid Handle { get; private set; }
        public RuntimeMethodHandle Method { get; private set; }
        /// <summary>
        /// Only the array reference is stored, so changes the caller makes to the array after
        /// construction show through this property.
        /// </summary>
        public object[] Arguments { get; private set; }
    }
    [Serializable]
    public sealed class InvokeProviderProxyMessage : ServiceMessageBase
    {
        public InvokeProviderProxyMessage(Guid handle, RuntimeMethodHandle method, object[] args)
        {
            this.Handle = handle;
            this.Method = method;
            this.Arguments = args;
        }

        /// <summary>
        /// The handle picks which opened proxy the call goes to, and Method and Arguments say what
        /// to run on it.
        /// </summary>
        public Guid Handle { get; private set; }
        public RuntimeMethodHandle Method { get; private set; }
        public object[] Arguments { get; private set; }
    }
    /// <summary>
    /// Represents a message requesting that the agent release an agent proxy.
    /// </summary>
    [Serializable]
    public sealed class ReleaseAgentProxyMessage : ServiceMessageBase
    {
        public ReleaseAgentProxyMessage(Guid handle)
        {
            this.Handle = handle;
        }

        public Guid Handle { get; private set; }
    }
    [Serializable]
    public sealed class ReleaseProviderProxyMessage : ServiceMessageBase
    {
        public ReleaseProviderProxyMessage(Guid handle)
        {
            this.Handle = handle;
        }

        /// <summary>
        /// Only the handle is needed here, since the proxy was already opened under it.
        /// </summary>
        public Guid Handle { get; private set; }
    }
}
