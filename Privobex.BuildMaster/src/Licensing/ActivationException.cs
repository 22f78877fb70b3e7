/*
 * Defines a serializable exception that carries only a message and an optional inner exception.
 * The protected constructor lets the runtime rebuild it from SerializationInfo during
 * deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Privobex.BuildMaster.Licensing
{
    [Serializable]
    public class ActivationException : Exception
    {
        public ActivationException() { }
        public ActivationException(string message) : base(message) { }
        public ActivationException(string message, Exception inner) : base(message, inner) { }
        protected ActivationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
