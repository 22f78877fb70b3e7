// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    /// <summary>On an extension's property: the control type that edits it in place of the default editor.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CustomEditorAttribute : Attribute
    {
        public CustomEditorAttribute(Type editorType)
        {
            this.EditorType = editorType ?? throw new ArgumentNullException(nameof(editorType));
        }

        public Type EditorType { get; }
    }
}
