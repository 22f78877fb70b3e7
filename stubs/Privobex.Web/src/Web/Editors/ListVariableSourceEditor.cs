// Replacement for the maker's Privobex.Web library: only the members this product calls.

namespace Privobex.Web.Editors;

/// <summary>
/// The editor of a list variable source's settings, made for a source type (the source's own [CustomEditor], else
/// one field per setting).
/// </summary>
public class ListVariableSourceEditor : ExtensionEditor
{
    /// <summary>The editor for a list variable source type.</summary>
    public static ExtensionEditor GetEditor(Type listVariableSourceType) => GetEditorInternal<ListVariableSourceEditor>(listVariableSourceType);
}
