using System;
using Privobex.BuildMaster.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for UI editors for concrete, implemented properties of <see cref="UserDirectory"/>.
    /// </summary>
    public abstract class UserDirectoryEditor : ExtensionEditor
    {
        /// <summary>
        /// Initializes new instance of <see cref="UserDirectoryEditor"/> class for use with the specified type.
        /// </summary>
        protected UserDirectoryEditor()
        {
        }

        /// <summary>
        /// When a user directory exposes no editable properties, no message is shown.
        /// </summary>
        internal override bool HideNoPropertiesMessage => true;

        /// <summary>
        /// Unlike the sibling editors, the expected extension type here is the editor base class
        /// itself, not the UserDirectory component type.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(UserDirectoryEditor);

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
