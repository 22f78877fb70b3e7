using System;
using System.Runtime.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents.Soap
{
    /// <summary>
    /// Thrown when an agent can't read the command it was sent.
    /// </summary>
    [Serializable]
    public sealed class UnsupportedCommandException : Exception
    {
        public UnsupportedCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        private UnsupportedCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
