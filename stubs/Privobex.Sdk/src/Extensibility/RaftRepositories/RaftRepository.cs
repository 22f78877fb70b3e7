// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Extensibility.RaftRepositories;

/// <summary>
/// The older raft API (items and versions as <see cref="RaftItem"/> and <see cref="RaftItemVersion"/>, every
/// call asynchronous), which the product still offers over a <see cref="RaftRepository2"/>.
/// </summary>
[Obsolete]
public abstract class RaftRepository : IDisposable
{
    protected RaftRepository()
    {
    }

    public abstract bool IsReadOnly { get; }
    public abstract bool SupportsVersioning { get; }

    public abstract RichDescription GetDescription();
    public abstract Task<ConfigurationTestResult> TestConfigurationAsync();
    public abstract Task<IEnumerable<RaftItem>> GetRaftItemsAsync();
    public abstract Task<IEnumerable<RaftItem>> GetRaftItemsAsync(RaftItemType type);
    /// <summary>The item, in the version given (null: the current one); null when there is none.</summary>
    public abstract Task<RaftItem> GetRaftItemAsync(RaftItemType type, string name, string version);
    public abstract Task<IEnumerable<RaftItemVersion>> GetRaftItemVersionsAsync(RaftItemType type, string name);
    public abstract Task<Stream> OpenRaftItemAsync(RaftItemType type, string name, FileMode fileMode, FileAccess fileAccess, string version);
    public abstract Task DeleteRaftItemAsync(RaftItemType type, string name);
    public abstract Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync();
    public abstract Task SetVariableAsync(RuntimeVariableName name, string value);
    public abstract Task<bool> DeleteVariableAsync(RuntimeVariableName name);
    public abstract Task<IEnumerable<string>> GetProjectsAsync(bool recursive);
    public abstract Task<RaftRepository> GetProjectScopedRaftRepositoryAsync(string project);
    public abstract Task CommitAsync(IUserDirectoryUser user);

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
    }
}
