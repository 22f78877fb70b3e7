// Replacement for the maker's Privobex.Web library: only the members this product calls.

namespace Privobex.Web.Editors;

/// <summary>
/// The editor of an issue source's settings, made for a source type (the source's own [CustomEditor], else one
/// field per setting); the source reads its issues through the resource that the page's picker names.
/// </summary>
public class IssueSourceEditor : ExtensionEditor
{
    /// <summary>The name of the resource currently picked on the page.</summary>
    protected Func<string> GetResourceName { get; private set; }

    /// <summary>The editor for an issue source type.</summary>
    public static IssueSourceEditor GetEditor(Type issueSourceType, Func<string> getResourceName)
    {
        var editor = (IssueSourceEditor)GetEditorInternal<IssueSourceEditor>(issueSourceType);
        editor.GetResourceName = getResourceName;
        return editor;
    }
}
