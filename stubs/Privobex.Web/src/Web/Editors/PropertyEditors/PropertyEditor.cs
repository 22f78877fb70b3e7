// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors
{
    /// <summary>
    /// Edits one property of an extension in its <see cref="ExtensionEditor"/> (named on the property by
    /// [CustomEditor]): the control it makes, the property's value shown in it and the value entered written back.
    /// </summary>
    public abstract class PropertyEditor
    {
        private ISimplePostControl editorControl;

        protected PropertyEditor(PropertyInfo property)
        {
            this.Property = property ?? throw new ArgumentNullException(nameof(property));
        }

        public PropertyInfo Property { get; }

        /// <summary>The control, made the first time it is asked for.</summary>
        public ISimplePostControl EditorControl => this.editorControl ??= this.CreateEditorControl();

        protected abstract ISimplePostControl CreateEditorControl();

        /// <summary>Shows the instance's value of the property in the control.</summary>
        protected internal abstract void BindToControl(object instance);

        /// <summary>The value entered, as text.</summary>
        protected internal abstract string GetRawValue();

        /// <summary>Puts the value entered into the instance's property.</summary>
        protected internal abstract void WriteToInstance(object instance);
    }
}
