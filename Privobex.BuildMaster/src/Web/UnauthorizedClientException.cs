/*
 * Exception for API clients that are not authorized; every instance reports one fixed message and
 * an empty stack trace, source and help link. The Source and HelpLink setters discard what they
 * receive, so these values stay empty even when code assigns them.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Throw when an <c>API</c> client is not authorized to communicate with BuildMaster.
    /// </summary>
    [Serializable]
    public sealed class UnauthorizedClientException : Exception
    {
        public UnauthorizedClientException()
            : base()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedClientException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        private UnauthorizedClientException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region Overrides

        public override string StackTrace
        {
            // Always empty wherever the exception was thrown, so no trace is exposed through this
            // property.
            get { return String.Empty; }
        }

        public override string Source
        {
            get
            {
                return String.Empty;
            }
            set { }
        }

        public override string HelpLink
        {
            get
            {
                return String.Empty;
            }
            set { }
        }

        public override string Message
        {
            get
            {
                // The text is fixed, and no constructor accepts a message.
                return "Client has not been authorized to access this service.";
            }
        }
        #endregion
    }
}
