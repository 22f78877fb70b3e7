/*
 * Carries communication failures between the web proxy factories and the service, usually wrapping
 * a MessengerException. The parameterless and inner-only constructors supply a fixed message that
 * tells the user to check that the service is running.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.BuildMaster.Web.WebApplication.Proxies
{
    [Serializable]
    internal sealed class CannotProxyException : Exception
    {
        public CannotProxyException()
            : base("Cannot communicate with the BuildMaster service. Ensure that the service is running and try restarting it if the problem persists.")
        {
        }
        public CannotProxyException(string message)
            : base(message)
        {
        }
        public CannotProxyException(string message, Exception inner)
            : base(message, inner)
        {
        }
        public CannotProxyException(Exception inner)
            : base("Cannot communicate with the BuildMaster service. Ensure that the service is running and try restarting it if the problem persists.", inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that goes with the Serializable attribute, letting instances
        /// be rebuilt from serialized data.
        /// </summary>
        private CannotProxyException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
