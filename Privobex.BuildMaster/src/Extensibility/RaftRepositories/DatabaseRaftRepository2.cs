/*
 * Stores raft items (named, typed byte content with version history) in the database through
 * stored-procedure wrappers on a data context, optionally scoped to a single application through
 * ApplicationId. Unless a caller supplies its own context first, the first use of DbContext lazily
 * creates a context and begins a transaction on it, so every later read, write, rename and delete
 * runs inside that transaction until Commit calls CommitTransaction. Name lookups all go through
 * one private helper that chooses between a raft-wide query and an application-accessible query,
 * and reads wrap the returned rows in DatabaseRaftItem2. Variables are not persisted, and project
 * scoping produces a new instance with its own context.
 */
using System.ComponentModel;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.UserDirectories;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Extensibility.RaftRepositories;

[DisplayName("Database")]
[Description("A raft repository that persists all information in BuildMaster's database.")]
public sealed class DatabaseRaftRepository2 : RaftRepository2
{
    /// <summary>
    /// Owned context, created on first DbContext access when no external context was set;
    /// GetDBContext starts a transaction on it, and Dispose releases it only if it was created.
    /// </summary>
    private readonly Lazy<Context> db;
    /// <summary>
    /// Caller-supplied context; when set it takes precedence and is never disposed by this class.
    /// </summary>
    private Context? externaldb;

    public DatabaseRaftRepository2()
    {
        this.db = new Lazy<Context>(GetDBContext);
    }
    public DatabaseRaftRepository2(int raftId) : this()
    {
        this.RaftId = raftId;
    }

    public override bool SupportsVersioning => true;
    public int? ApplicationId { get; set; }
    public Context DbContext
    {
        // Reading this with no external context forces the lazy value, creating the owned context
        // and its transaction.
        get => this.externaldb ?? this.db.Value;
        set
        {
            // Once the owned context exists, earlier calls have already run in its transaction, so
            // swapping contexts is refused; an external context can still be replaced because
            // setting it never creates the owned one.
            if (this.db.IsValueCreated)
                throw new InvalidOperationException("Cannot set DbContext after accessing methods.");
            else if (value == null)
                throw new ArgumentNullException("Cannot set DbContext to null.");

            this.externaldb = value;
        }
    }

    /// <summary>
    /// Silently does nothing when no item with this type and name is visible to the current scope.
    /// </summary>
    public override void DeleteRaftItem(RaftItemType type, string name)
    {
        var item = this.GetDbRaftItem(type, name);
        if (item != null)
            this.DbContext.Rafts_DeleteRaftItem(item.RaftItem_Id, YNIndicator.No);
    }
    public override async Task DeleteRaftItemAsync(RaftItemType type, string name, CancellationToken cancellationToken = default)
    {
        var item = await this.GetDbRaftItemAsync(type, name).ConfigureAwait(false);
        if (item != null)
            await this.DbContext.Rafts_DeleteRaftItemAsync(item.RaftItem_Id, YNIndicator.No).ConfigureAwait(false);
    }
    /// <summary>
    /// Removes one stored version by number, keeping the item; no-op when the item is not found.
    /// </summary>
    public async Task DeleteRaftItemVersionAsync(RaftItemType type, string name, int version)
    {
        var item = await this.GetDbRaftItemAsync(type, name).ConfigureAwait(false);
        if (item != null)
            await this.DbContext.Rafts_DeleteRaftItemVersionAsync(item.RaftItem_Id, version).ConfigureAwait(false);
    }
    public async Task RenameRaftItemAsync(RaftItemType type, string name, string newName)
    {
        var item = await this.GetDbRaftItemAsync(type, name).ConfigureAwait(false);
        if (item != null)
            await this.DbContext.Rafts_RenameRaftItemAsync(item.RaftItem_Id, newName).ConfigureAwait(false);
    }

    /// <summary>
    /// Rows are materialized with ToList, so the query runs here rather than when the caller
    /// enumerates.
    /// </summary>
    public override IEnumerable<RaftItem2> GetRaftItems() => this.DbContext.Rafts_GetRaftItems(this.RaftId, this.ApplicationId).Select(i => new DatabaseRaftItem2(i)).ToList();
    public override async IAsyncEnumerable<RaftItem2> GetRaftItemsAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var i in await this.DbContext.Rafts_GetRaftItemsAsync(this.RaftId, this.ApplicationId).ConfigureAwait(false))
        {
            yield return new DatabaseRaftItem2(i);
        }
    }

    public override IEnumerable<RaftItem2> GetRaftItems(RaftItemType type) => this.DbContext.Rafts_GetRaftItems(this.RaftId, this.ApplicationId, (int)type).Select(i => new DatabaseRaftItem2(i)).ToList();
    public override async IAsyncEnumerable<RaftItem2> GetRaftItemsAsync(RaftItemType type, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        foreach (var i in await this.DbContext.Rafts_GetRaftItemsAsync(this.RaftId, this.ApplicationId, (int)type).ConfigureAwait(false))
        {
            yield return new DatabaseRaftItem2(i);
        }
    }
    public override RaftItem2? GetRaftItem(RaftItemType type, string name, string? version)
    {
        var item = this.GetDbRaftItem(type, name);
        if (item == null)
            return null;

        // Version matching is by string, so version "3" matches RaftItemVersion_Number 3, while
        // "03" does not and falls through to the version list.
        if (version == null || version == item.RaftItemVersion_Number.ToString())
            return new DatabaseRaftItem2(item);

        // The latest-version row supplies the name and application; only the content-bearing
        // version row comes from the version history.
        var versionItem = this.DbContext.Rafts_GetRaftItemVersions(item.RaftItem_Id).FirstOrDefault(v => v.RaftItemVersion_Number.ToString() == version);
        if (versionItem == null)
            return null;

        return new DatabaseRaftItem2(type, item.RaftItem_Name, versionItem, item.Application_Id);
    }
    public override async Task<RaftItem2?> GetRaftItemAsync(RaftItemType type, string name, string? version, CancellationToken cancellationToken = default)
    {
        var item = await this.GetDbRaftItemAsync(type, name).ConfigureAwait(false);
        if (item == null)
            return null;

        if (version == null || version == item.RaftItemVersion_Number.ToString())
            return new DatabaseRaftItem2(item);

        var versionItem = (await this.DbContext.Rafts_GetRaftItemVersionsAsync(item.RaftItem_Id).ConfigureAwait(false))
            .FirstOrDefault(v => v.RaftItemVersion_Number.ToString() == version);
        if (versionItem == null)
            return null;

        return new DatabaseRaftItem2(type, item.RaftItem_Name, versionItem, item.Application_Id);
    }
    public override IEnumerable<RaftItem2> GetRaftItemVersions(RaftItemType type, string name)
    {
        var item = this.GetDbRaftItem(type, name);
        // An unknown item yields an empty list rather than null.
        return item == null
            ? []
            : this.DbContext.Rafts_GetRaftItemVersions(item.RaftItem_Id).Select(v => new DatabaseRaftItem2(type, item.RaftItem_Name, v, item.Application_Id)).ToList();
    }
    public override async IAsyncEnumerable<RaftItem2> GetRaftItemVersionsAsync(RaftItemType type, string name, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var item = await this.GetDbRaftItemAsync(type, name).ConfigureAwait(false);
        if (item == null)
            yield break;

        foreach (var v in await this.DbContext.Rafts_GetRaftItemVersionsAsync(item.RaftItem_Id).ConfigureAwait(false))
        {
            yield return new DatabaseRaftItem2(type, item.RaftItem_Name, v, item.Application_Id);
        }
    }
    /// <summary>
    /// Variables are not stored by this repository: reads return an empty map, writes are ignored
    /// and deletes report false.
    /// </summary>
    public override IReadOnlyDictionary<RuntimeVariableName, string> GetVariables()
    {
        return new Dictionary<RuntimeVariableName, string>();
    }
    public override void SetVariable(RuntimeVariableName name, string value)
    {
    }
    public override bool DeleteVariable(RuntimeVariableName name)
    {
        return false;
    }
    public override void WriteRaftItem(RaftItemType type, string name, byte[] content, DateTimeOffset? timestamp = null, string? userName = null)
    {
        // Missing arguments default as follows: timestamp to the current local time, user to the
        // web user's name or else "SYSTEM", and null content to an empty array.
        this.DbContext.Rafts_CreateOrUpdateRaftItem(this.RaftId, (int)type, name, timestamp ?? DateTimeOffset.Now, userName ?? WebUserContext.UserInfo?.Name ?? "SYSTEM", content ?? [], this.ApplicationId);
    }
    public override Task WriteRaftItemAsync(RaftItemType type, string name, byte[] content, DateTimeOffset? timestamp = null, string? userName = null, CancellationToken cancellationToken = default)
    {
        return this.DbContext.Rafts_CreateOrUpdateRaftItemAsync(this.RaftId, (int)type, name, timestamp ?? DateTimeOffset.Now, userName ?? WebUserContext.UserInfo?.Name ?? "SYSTEM", content ?? [], this.ApplicationId);
    }
    /// <summary>
    /// The user argument is not used; this commits whatever transaction is open on the current
    /// context, owned or external.
    /// </summary>
    public override void Commit(IUserDirectoryUser? user)
    {
        this.DbContext.CommitTransaction();
    }
    /// <summary>
    /// An application-scoped repository lists no projects because applications cannot nest;
    /// otherwise every cached application name is returned and recursive has no effect.
    /// </summary>
    public override IEnumerable<string> GetProjects(bool recursive) => this.ApplicationId != null ? [] : ApplicationCache.GetApplications().Select(a => a.Application_Name).ToList();
    public override IAsyncEnumerable<string> GetProjectsAsync(bool recursive, CancellationToken cancellationToken = default) => this.ApplicationId != null ? Enumerable.Empty<string>().ToAsyncEnumerable() : ApplicationCache.GetApplications().Select(a => a.Application_Name).ToAsyncEnumerable();

    /// <summary>
    /// An empty project name returns a fresh repository with the same raft and scope; the new
    /// instance creates its own context, so its writes are not part of this repository's
    /// transaction.
    /// </summary>
    public override RaftRepository2 GetProjectScopedRaftRepository(string project)
    {
        if (string.IsNullOrEmpty(project))
            return new DatabaseRaftRepository2(this.RaftId) { RaftName = this.RaftName, ApplicationId = this.ApplicationId };

        // Only a raft-wide repository can be narrowed to an application.
        if (this.ApplicationId != null)
            throw new NotSupportedException("BuildMaster does not support nested applications.");

        // An unknown application name throws rather than returning an unscoped repository.
        var app = ApplicationCache.GetApplication(project) ?? throw new ArgumentException($"Application \"{project}\" not found.");
        return new DatabaseRaftRepository2(this.RaftId) { RaftName = this.RaftName, ApplicationId = app.Application_Id };
    }

    /// <summary>
    /// Only the owned context is disposed; an external context stays with whoever supplied it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.db.IsValueCreated)
            this.db.Value.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Without an application, only items stored with a null application are searched; with one,
    /// the accessible-to-application query is used, and the first returned row is taken as the
    /// item.
    /// </summary>
    private RaftItems_Extended? GetDbRaftItem(RaftItemType type, string name)
    {
        return this.ApplicationId is null
            ? this.DbContext.Rafts_GetRaftItems(this.RaftId, Application_Id: null, (int)type, name).FirstOrDefault()
            : this.DbContext.Rafts_GetRaftItemsAccessibleToApplication(Application_Id: this.ApplicationId, Raft_Id: this.RaftId, (int)type, name).FirstOrDefault();
    }
    private async Task<RaftItems_Extended?> GetDbRaftItemAsync(RaftItemType type, string name)
    {
        return this.ApplicationId is null
            ? (await this.DbContext.Rafts_GetRaftItemsAsync(this.RaftId, Application_Id: null, (int)type, name).ConfigureAwait(false)).FirstOrDefault()
            : (await this.DbContext.Rafts_GetRaftItemsAccessibleToApplicationAsync(Application_Id: this.ApplicationId, Raft_Id: this.RaftId, (int)type, name).ConfigureAwait(false)).FirstOrDefault();
    }
    /// <summary>
    /// The transaction is started before the context is handed out, so all work through the owned
    /// context is held until Commit.
    /// </summary>
    private static Context GetDBContext()
    {
        var context = new Context();
        context.BeginTransaction();
        return context;
    }
}
