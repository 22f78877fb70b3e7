using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Represents a base class for exceptions related to extension loading.
    /// </summary>
    [Serializable]
    public abstract class ExtensionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        protected ExtensionException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="inner">Inner exception.</param>
        protected ExtensionException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="assembly">The assembly related to the exception.</param>
        /// <param name="message">The exception message.</param>
        protected ExtensionException(Assembly assembly, string message)
            : this(assembly, message, null)
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="extensionInfo">Information about the extension.</param>
        /// <param name="message">The exception message.</param>
        protected ExtensionException(ExtensionAssemblyInfo extensionInfo, string message)
            : this(extensionInfo, message, null)
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="assembly">The assembly related to the exception.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">Inner exception.</param>
        protected ExtensionException(Assembly assembly, string message, Exception inner)
            : this(new ExtensionAssemblyInfo(assembly), message, inner)
        {
        }
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="extensionInfo">Information about the extension.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="inner">Inner exception.</param>
        protected ExtensionException(ExtensionAssemblyInfo extensionInfo, string message, Exception inner)
            : base(message, inner)
        {
            this.ExtensionVersion = extensionInfo.Version;
            this.ExtensionName = extensionInfo.Name;
            this.ExtensionDescription = extensionInfo.Description;
        }
        /// <summary>
        /// Initializes a new instance of <see cref="ExtensionException"/> class.
        /// </summary>
        /// <param name="info">The binary serialization information.</param>
        /// <param name="context">The streaming context.</param>
        protected ExtensionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // An empty or malformed stored version leaves ExtensionVersion null instead of making
            // deserialization fail.
            try
            {
                this.ExtensionVersion = new Version(info.GetString("_ExtensionVersion"));
            }
            catch { }
            // These key names must match the ones written in GetObjectData.
            this.ExtensionName = info.GetString("_ExtensionName");
            this.ExtensionDescription = info.GetString("_ExtensionDescription");
        }

        /// <summary>
        /// Gets the version of the extension which generated the exception.
        /// </summary>
        public Version ExtensionVersion { get; private set; }
        /// <summary>
        /// Gets the name of the extension which generated the exception.
        /// </summary>
        public string ExtensionName { get; private set; }
        /// <summary>
        /// Gets the description of the extension which generated the exception.
        /// </summary>
        public string ExtensionDescription { get; private set; }

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> object with the parameter name, additional exception information and information about the exception class.
        /// </summary>
        /// <param name="info">The binary serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Null values are stored as empty strings, so after a round trip a null name or
            // description comes back as empty, and a null version fails to parse and stays null.
            info.AddValue("_ExtensionVersion", this.ExtensionVersion != null ? this.ExtensionVersion.ToString() : string.Empty);
            info.AddValue("_ExtensionName", this.ExtensionName ?? string.Empty, typeof(string));
            info.AddValue("_ExtensionDescription", this.ExtensionDescription ?? string.Empty, typeof(string));
        }
    }
}
