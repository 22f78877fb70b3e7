// Replacement for the maker's SDK library: only the members this product calls.
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.Extensibility.RaftRepositories;

/// <summary>
/// A store of plans, scripts, pipelines and other items ("raft"). Synchronous members default to the
/// asynchronous ones and the other way round, so an implementation overrides whichever it can do best.
/// </summary>
public abstract class RaftRepository2 : IDisposable
{
    protected RaftRepository2()
    {
    }

    public const string DefaultName = "Default";

    public int RaftId { get; set; }
    [Persistent]
    public string RaftName { get; set; }
    public virtual bool IsReadOnly => false;
    public virtual bool SupportsVersioning => false;

    public virtual RichDescription GetDescription() => new RichDescription(this.GetType().Name);
    public virtual Task<ConfigurationTestResult> TestConfigurationAsync() => Task.FromResult(ConfigurationTestResult.Success);

    public virtual IEnumerable<RaftItem2> GetRaftItems() => Enum.GetValues(typeof(RaftItemType)).Cast<RaftItemType>().Distinct().SelectMany(this.GetRaftItems);
    public virtual async IAsyncEnumerable<RaftItem2> GetRaftItemsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var item in this.GetRaftItems())
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return item;
        }
        await Task.CompletedTask.ConfigureAwait(false);
    }
    public abstract IEnumerable<RaftItem2> GetRaftItems(RaftItemType type);
    public virtual async IAsyncEnumerable<RaftItem2> GetRaftItemsAsync(RaftItemType type, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var item in this.GetRaftItems(type))
        {
            cancellationToken.ThrowIfCancellationRequested();
            yield return item;
        }
        await Task.CompletedTask.ConfigureAwait(false);
    }

    public abstract RaftItem2 GetRaftItem(RaftItemType type, string name, string version);
    public RaftItem2 GetRaftItem(RaftItemType type, string name) => this.GetRaftItem(type, name, null);
    public virtual Task<RaftItem2> GetRaftItemAsync(RaftItemType type, string name, string version, CancellationToken cancellationToken = default) => Task.FromResult(this.GetRaftItem(type, name, version));
    public Task<RaftItem2> GetRaftItemAsync(RaftItemType type, string name) => this.GetRaftItemAsync(type, name, null);

    public virtual IEnumerable<RaftItem2> GetRaftItemVersions(RaftItemType type, string name)
    {
        var item = this.GetRaftItem(type, name, null);
        return item == null ? [] : [item];
    }
    public virtual async IAsyncEnumerable<RaftItem2> GetRaftItemVersionsAsync(RaftItemType type, string name, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var item in this.GetRaftItemVersions(type, name))
            yield return item;
        await Task.CompletedTask.ConfigureAwait(false);
    }

    public abstract void WriteRaftItem(RaftItemType type, string name, byte[] content, DateTimeOffset? timestamp = null, string userName = null);
    public virtual Task WriteRaftItemAsync(RaftItemType type, string name, byte[] content, DateTimeOffset? timestamp = null, string userName = null, CancellationToken cancellationToken = default)
    {
        this.WriteRaftItem(type, name, content, timestamp, userName);
        return Task.CompletedTask;
    }
    /// <summary>Writes the text as UTF-8 (no byte order mark).</summary>
    public void WriteRaftItem(RaftItemType type, string name, string content, DateTimeOffset? timestamp = null, string userName = null) => this.WriteRaftItem(type, name, Encode(content), timestamp, userName);
    public Task WriteRaftItemAsync(RaftItemType type, string name, string content, DateTimeOffset? timestamp = null, string userName = null, CancellationToken cancellationToken = default) => this.WriteRaftItemAsync(type, name, Encode(content), timestamp, userName, cancellationToken);
    public abstract void DeleteRaftItem(RaftItemType type, string name);
    public virtual Task DeleteRaftItemAsync(RaftItemType type, string name, CancellationToken cancellationToken = default)
    {
        this.DeleteRaftItem(type, name);
        return Task.CompletedTask;
    }

    /// <summary>Writes every item (latest version) into a zip archive on the stream, one entry per item named "type/name".</summary>
    public virtual async Task SaveToZipAsync(Stream output, CancellationToken cancellationToken = default)
    {
        using var zip = new System.IO.Compression.ZipArchive(output, System.IO.Compression.ZipArchiveMode.Create, true);
        await foreach (var item in this.GetRaftItemsAsync(cancellationToken).ConfigureAwait(false))
        {
            var entry = zip.CreateEntry(item.ItemType + "/" + item.ItemName);
            entry.LastWriteTime = item.LastWriteTime;
            using var source = item.OpenRead();
            using var target = entry.Open();
            await source.CopyToAsync(target).ConfigureAwait(false);
        }
    }

    public virtual IReadOnlyDictionary<RuntimeVariableName, string> GetVariables() => new Dictionary<RuntimeVariableName, string>();
    public virtual Task<IReadOnlyDictionary<RuntimeVariableName, string>> GetVariablesAsync() => Task.FromResult(this.GetVariables());
    public virtual void SetVariable(RuntimeVariableName name, string value) => throw new NotSupportedException("This raft does not store variables.");
    public virtual bool DeleteVariable(RuntimeVariableName name) => false;

    public virtual IEnumerable<string> GetProjects(bool recursive) => [];
    public virtual IAsyncEnumerable<string> GetProjectsAsync(bool recursive, CancellationToken cancellationToken = default) => ToAsync(this.GetProjects(recursive));
    public virtual RaftRepository2 GetProjectScopedRaftRepository(string project) => throw new NotSupportedException("This raft has no projects.");
    public virtual Task<RaftRepository2> GetProjectScopedRaftRepositoryAsync(string project, CancellationToken cancellationToken = default) => Task.FromResult(this.GetProjectScopedRaftRepository(project));

    /// <summary>Saves what was written (for rafts that stage writes, such as a git working copy).</summary>
    public virtual void Commit(IUserDirectoryUser user)
    {
    }
    public virtual Task CommitAsync(IUserDirectoryUser user)
    {
        this.Commit(user);
        return Task.CompletedTask;
    }
    public Task CommitAsync(IUserDirectoryUser user, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return this.CommitAsync(user);
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
    }

    private static byte[] Encode(string content) => content == null ? null : new System.Text.UTF8Encoding(false).GetBytes(content);

    private static async IAsyncEnumerable<T> ToAsync<T>(IEnumerable<T> items)
    {
        foreach (var item in items)
            yield return item;
        await Task.CompletedTask.ConfigureAwait(false);
    }
}
