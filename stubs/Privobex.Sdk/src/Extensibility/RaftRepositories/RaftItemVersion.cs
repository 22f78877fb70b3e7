// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.RaftRepositories;

/// <summary>One version of a raft item, as the older raft API lists them.</summary>
public sealed class RaftItemVersion
{
    public RaftItemVersion(string version, DateTimeOffset lastWriteTime, string modifiedByUser)
    {
        this.Version = version;
        this.LastWriteTime = lastWriteTime;
        this.ModifiedByUser = modifiedByUser;
    }

    public string Version { get; }
    public DateTimeOffset LastWriteTime { get; }
    public string ModifiedByUser { get; }
}
