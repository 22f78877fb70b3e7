using System;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Names the control that edits the marked extension, operation or property in place of the
    /// editor built from its properties; the editor is created through its parameterless constructor.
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
