using System;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Names the control that edits the marked extension, operation or property in place of the
    /// editor built from its properties; an extension's or operation's editor is created through its
    /// parameterless constructor, a property's through its constructor that takes the PropertyInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class CustomEditorAttribute : Attribute
    {
        public CustomEditorAttribute(Type editorType)
        {
            this.EditorType = editorType ?? throw new ArgumentNullException(nameof(editorType));
        }

        public Type EditorType { get; }
    }
}
