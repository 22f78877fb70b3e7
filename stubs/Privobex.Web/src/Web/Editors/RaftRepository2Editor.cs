// Replacement for the maker's Privobex.Web library: only the members this product calls.

namespace Privobex.Web.Editors;

/// <summary>
/// The editor of a raft's settings, made for a raft type and the environment the raft is restricted to
/// (the raft's own [CustomEditor], else one field per setting).
/// </summary>
public class RaftRepository2Editor : ExtensionEditor
{
    /// <summary>The environment the raft is restricted to, if any.</summary>
    protected int? EnvironmentId { get; private set; }

    /// <summary>The editor for a raft type restricted to an environment (or to none).</summary>
    public static RaftRepository2Editor GetEditor(Type raftType, int? environmentId)
    {
        var editor = (RaftRepository2Editor)GetEditorInternal<RaftRepository2Editor>(raftType);
        editor.EnvironmentId = environmentId;
        return editor;
    }
}
