// Replacement for the maker's Privobex.Web library: only the members this product calls.

namespace Privobex.Web.Editors;

/// <summary>
/// The editor of a secure resource's settings (the resource's own [CustomEditor], else one field per setting);
/// the credentials the resource uses are chosen beside it and written into it with the other settings.
/// </summary>
public class SecureResourceEditor : ExtensionEditor
{
    private Func<string> getCredentialName;

    /// <summary>The credential name chosen for the resource (empty for none).</summary>
    protected string CredentialName => this.getCredentialName?.Invoke();

    /// <summary>The editor for a resource type; the credential name is read when the resource is written.</summary>
    public static SecureResourceEditor GetEditor(Type resourceType, Func<string> getCredentialName)
    {
        var editor = (SecureResourceEditor)GetEditorInternal<SecureResourceEditor>(resourceType);
        editor.getCredentialName = getCredentialName;
        return editor;
    }

    public override void WriteToInstance(object instance)
    {
        base.WriteToInstance(instance);
        var property = instance?.GetType().GetProperty("CredentialName");
        if (property != null && property.CanWrite && this.getCredentialName != null)
        {
            var name = this.CredentialName;
            property.SetValue(instance, string.IsNullOrEmpty(name) ? null : name);
        }
    }
}
