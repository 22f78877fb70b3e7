using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Represents an exception that is thrown when an extension is discovered that is marked as deprecated or obsolete.
    /// </summary>
    [Serializable]
    public sealed class DeprecatedExtensionException : ExtensionException
    {
        /// <summary>
        /// Initializes a new instance of <see cref="DeprecatedExtensionException"/> class.
        /// </summary>
        /// <param name="deprecatedVersion">The version in which the extension was deprecated.</param>
        /// <param name="assembly">The assembly which is deprecated.</param>
        public DeprecatedExtensionException(Version deprecatedVersion, Assembly assembly)
            : base(assembly, FormatMessage(deprecatedVersion))
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="DeprecatedExtensionException"/> class.
        /// </summary>
        /// <param name="deprecatedVersion">The version in which the extension was deprecated.</param>
        /// <param name="extensionInfo">Information about the extension which is deprecated.</param>
        public DeprecatedExtensionException(Version deprecatedVersion, ExtensionAssemblyInfo extensionInfo)
            : base(extensionInfo, FormatMessage(deprecatedVersion))
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="DeprecatedExtensionException"/> class.
        /// </summary>
        /// <param name="deprecatedVersion">The version in which the extension was deprecated.</param>
        /// <param name="extensionInfo">Information about the extension which is deprecated.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public DeprecatedExtensionException(Version deprecatedVersion, ExtensionAssemblyInfo extensionInfo, Exception inner)
            : base(extensionInfo, FormatMessage(deprecatedVersion), inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DeprecatedExtensionException"/> class.
        /// </summary>
        /// <param name="info">The binary serialization information.</param>
        /// <param name="context">The streaming context.</param>
        private DeprecatedExtensionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The version is formatted with Version.ToString. A null version leaves a blank in the
        /// message instead of throwing.
        /// </summary>
        private static string FormatMessage(Version deprecatedVersion)
        {
            // The message tells the user how to recover: delete the extension or update it.
            return string.Format("Extension deprecated as of BuildMaster {0}. Delete the extension or update it to a supported version.", deprecatedVersion);
        }
    }
}
