using System;
using System.Runtime.Serialization;
using Privobex.BuildMaster.Extensibility;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Represents an exception that is thrown when the current version of BuildMaster is does not support an extension.
    /// </summary>
    [Serializable]
    public sealed class ExtensionNotSupportedException : ExtensionException
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionNotSupportedException"/> class.
        /// </summary>
        /// <param name="requiredVersion">The minimum BuildMaster version required.</param>
        public ExtensionNotSupportedException(Version requiredVersion)
            : base(FormatMessage(requiredVersion))
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionNotSupportedException"/> class.
        /// </summary>
        /// <param name="info">The binary serialization information.</param>
        /// <param name="context">The streaming context.</param>
        private ExtensionNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// For example, a requiredVersion of 5.0 gives "Extension requires BuildMaster 5.0 or
        /// newer."
        /// </summary>
        private static string FormatMessage(Version requiredVersion)
        {
            // This exception carries no extension information, so ExtensionName, ExtensionVersion
            // and ExtensionDescription stay null.
            return string.Format("Extension requires BuildMaster {0} or newer.", requiredVersion);
        }
    }
}
