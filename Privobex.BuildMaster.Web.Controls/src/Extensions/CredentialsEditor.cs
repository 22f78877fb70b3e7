using System;
using Privobex.Extensibility.Credentials;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for UI editors for concrete, implemented properties of <see cref="ResourceCredentials"/>.
    /// </summary>
    public abstract class CredentialsEditor : ExtensionEditor
    {
        /// <summary>
        /// Initializes new instance of <see cref="CredentialsEditor"/> class for use with the specified type.
        /// </summary>
        protected CredentialsEditor()
        {
        }

        /// <summary>
        /// Editors derived from this base are checked against ResourceCredentials as their
        /// extension type.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(ResourceCredentials);

        /// <summary>
        /// Gets an editor associated with the specified type.
        /// </summary>
        /// <param name="type">Type of the extension component.</param>
        /// <returns>An instance of <see cref="ExtensionEditor"/> that can be used to editor properties of the component.</returns>
        public static ExtensionEditor GetEditor(Type type)
        {
            // The editor is chosen by the shared ExtensionEditor lookup for the given component
            // type.
            return GetEditorInternal(type);
        }
    }
}
