using System;
using Privobex.BuildMaster.Extensibility.ListVariableSources;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Editor for list variable sources.
    /// </summary>
    public abstract class ListVariableSourceEditor : ExtensionEditor
    {
        protected ListVariableSourceEditor()
        {
        }

        /// <summary>
        /// Initialize rejects types that do not derive from ListVariableSource.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(ListVariableSource);

        /// <summary>
        /// Gets the editor for a specifed list variable source type.
        /// </summary>
        /// <param name="type">Type to create editor for.</param>
        /// <returns>Editor</returns>
        public static ExtensionEditor GetEditor(Type type)
        {
            return ExtensionEditor.GetEditorInternal(type);
        }
    }
}
