// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>Identifies a change script in the database's history.</summary>
public sealed class ChangeScriptId : IEquatable<ChangeScriptId>
{
    public ChangeScriptId(int scriptId, long legacyReleaseSequence, Guid? guid = null)
    {
        this.ScriptId = scriptId;
        this.LegacyReleaseSequence = legacyReleaseSequence;
        this.Guid = guid;
    }

    public int ScriptId { get; }
    public long LegacyReleaseSequence { get; }
    /// <summary>Null for scripts recorded before scripts had GUIDs.</summary>
    public Guid? Guid { get; }

    public bool Equals(ChangeScriptId other) => other != null && (this.Guid != null && other.Guid != null ? this.Guid == other.Guid : this.ScriptId == other.ScriptId);
    public override bool Equals(object obj) => this.Equals(obj as ChangeScriptId);
    public override int GetHashCode() => this.ScriptId;
    public override string ToString() => this.Guid != null ? this.Guid.ToString() : this.ScriptId.ToString();
}
