/*
 * Exception rebuilt from the text fields of a SOAP fault when the serialized exception could not
 * be restored. Its Message, StackTrace and Source overrides return the stored strings instead of
 * the base values; UnwrapException passes the original exception's type name as the source.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Web.Services.Protocols;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Represents an exception read from SOAP fault details that could not be deserialized.
    /// </summary>
    [Serializable]
    public sealed class UnwrappableException : Exception
    {
        private string _message;
        private string _stackTrace;
        private string _source;

        /// <summary>
        /// Leaves all three fields null, so the overrides return null.
        /// </summary>
        public UnwrappableException()
            : base()
        {
        }

        public UnwrappableException(string message, string stackTrace, string source)
        {
            _message = message;
            _stackTrace = stackTrace;
            _source = source;
        }

        private UnwrappableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region Overrides

        public override string Message
        {
            get { return _message; }
        }

        public override string StackTrace
        {
            get { return _stackTrace; }
        }

        public override string Source
        {
            get
            {
                return _source;
            }
        }
        #endregion
    }
}
