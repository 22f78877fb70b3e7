/*
 * Loads, writes and deletes raft items by resolving each item id to a raft repository, which is
 * created on first use through Factory and then cached in this instance under a key of application
 * and raft name. Application-scoped ids map to that application's raft, and global ids map to a
 * named raft. Listing with the global application walks every raft row returned by the database.
 * Reads report failures inside RaftItemLoadResults instead of throwing; writes throw when no raft
 * is found, while deletes return quietly. Writes and deletes commit immediately with the current
 * user, and Dispose disposes every cached raft.
 */
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.Data;
using Privobex.UPack;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Diagnostics;
using Privobex.Security;
using System.Diagnostics.CodeAnalysis;
using Privobex.BuildMaster.Data;
namespace Privobex.BuildMaster.Rafts;

/// <summary>
/// Owns every raft it opens, so an instance should be disposed once the caller is done with its
/// items. The cache is per instance and is not shared between instances.
/// </summary>
public sealed class RaftItemSource : IDisposable
{
    /// <summary>
    /// Exists only for the struct's equality comparer
    /// </summary>
    private readonly struct RaftKey : IEquatable<RaftKey>
    {
        /// <summary>
        /// Application keys are built with a null raft name, and global keys with
        /// ApplicationId.Global and the raft's name, so the pair identifies one raft either way.
        /// </summary>
        public RaftKey(ApplicationId applicationId, string raftName)
        {
            this.ApplicationId = applicationId;
            this.RaftName = raftName;
        }

        public ApplicationId ApplicationId { get; }
        public string RaftName { get; }

        /// <summary>
        /// Lets callers use RaftName without a null check after testing IsGlobal, matching
        /// GetRaft(RaftId), which always supplies a name for global keys.
        /// </summary>
        [MemberNotNullWhen(true, nameof(RaftName))]
        public bool IsGlobal => this.ApplicationId.IsGlobal;

        /// <summary>
        /// Names compare case-insensitively, so "Main" and "main" under the same application
        /// resolve to the same cached raft.
        /// </summary>
        public bool Equals(RaftKey other)
            => this.ApplicationId == other.ApplicationId && string.Equals(this.RaftName, other.RaftName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object? obj)
        {
            if (obj is RaftKey k)
                return this.Equals(k);

            return false;
        }


        /// <summary>
        /// Hashes the name only, with null treated as empty, so all application keys share one hash
        /// and are told apart by Equals comparing ApplicationId. This stays consistent with Equals
        /// because equal keys have names that are equal ignoring case.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.RaftName ?? string.Empty);
    }

    /// <summary>
    /// Guards Dispose so that repeated calls dispose each raft only once.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// When true, each raft is synchronized once, at the moment GetRaft(RaftKey) first creates and
    /// caches it.
    /// </summary>
    private readonly bool fetch;
    /// <summary>
    /// cached rafts for easy lookup
    /// </summary>
    private readonly Dictionary<RaftKey, RaftRepository2> rafts = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="RaftItemSource"/> class.
    /// </summary>
    /// <param name="fetch">Should I fetch the latest version of the rafts?</param>
    /// <remarks>
    /// This should only be passed true once per request. If true, then the raft will be updated to the latest version
    /// This could take a few seconds for each raft that needs to be fetched.
    /// </remarks>
    public RaftItemSource(bool fetch = false)
    {
        this.fetch = fetch;
    }

    #region Deletes

    /// <summary>
    /// Returns without error when the item's raft cannot be built. Otherwise the deletion is
    /// committed right away, attributed to the current user if a user context exists.
    /// </summary>
    public void DeleteItem(RaftItemId itemId)
    {
        ArgumentNullException.ThrowIfNull(itemId);

        var raft = this.GetRaft(itemId);

        if (raft is null)
        {
            return;
        }

        raft.DeleteRaftItem(itemId.ItemType, itemId.ItemName);
        raft.Commit(UserContext.Current?.UserInfo);
    }
    /// <summary>
    /// Parses the app-relative id against the application before deleting, so any parse error comes
    /// from RaftItemId.Parse.
    /// </summary>
    public void DeleteItem(RaftItemType itemType, ApplicationId applicationId, string appRelativeId)
    {
        var id = RaftItemId.Parse(itemType, applicationId, appRelativeId);
        this.DeleteItem(id);
    }

    /// <summary>
    /// Follows the same flow as DeleteItem but awaits the delete and the commit in turn, so the
    /// commit starts only after the delete has finished.
    /// </summary>
    public async Task DeleteItemAsync(RaftItemId itemId)
    {
        ArgumentNullException.ThrowIfNull(itemId);

        var raft = this.GetRaft(itemId);

        if (raft is null)
        {
            return;
        }

        await raft.DeleteRaftItemAsync(itemId.ItemType, itemId.ItemName).ConfigureAwait(false);
        await raft.CommitAsync(UserContext.Current?.UserInfo).ConfigureAwait(false);
    }

    public Task DeleteItemAsync(RaftItemType itemType, ApplicationId applicationId, string appRelativeId)
    {
        var id = RaftItemId.Parse(itemType, applicationId, appRelativeId);
        return this.DeleteItemAsync(id);
    }


    #endregion

    public RaftItemLoadResults GetItem(RaftItemId itemId, string? version = null)
         => this.GetItemInternal(itemId, version);

    public RaftItemLoadResults GetItem(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string? version = null)
        => this.GetItemInternal(RaftItemId.Parse(itemType, applicationId, appRelativeId), version);

    public Task<RaftItemLoadResults> GetItemAsync(RaftItemId itemId, string? version = null)
        => this.GetItemInternalAsync(itemId, version);
    public Task<RaftItemLoadResults> GetItemAsync(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string? version = null)
        => this.GetItemInternalAsync(RaftItemId.Parse(itemType, applicationId, appRelativeId), version);

    /// <summary>
    /// The item type and any extra types are merged into one filter array, in the order given.
    /// </summary>
    public IEnumerable<RaftItemLoadResults> GetItems(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalitemTypes)
        => this.GetItemsInternal(applicationId, AdaptItemTypesToArray(itemType, additionalitemTypes));

    public Task<IEnumerable<RaftItemLoadResults>> GetItemsAsync(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalitemTypes)
        => this.GetItemsInternalAsync(applicationId, AdaptItemTypesToArray(itemType, additionalitemTypes));    

    /// <summary>
    /// Unlike GetItems, this returns the application's items followed by the items of every global
    /// raft, unless the application is itself global.
    /// </summary>
    public IEnumerable<RaftItemLoadResults> GetAllItemsForContext(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalitemTypes)
        => this.GetAllItemsForContextInternal(applicationId, AdaptItemTypesToArray(itemType, additionalitemTypes));

    public Task<IEnumerable<RaftItemLoadResults>> GetAllItemsForContextAsync(ApplicationId applicationId, RaftItemType itemType, params RaftItemType[] additionalitemTypes)
    => this.GetAllItemsForContextInternalAsync(applicationId, AdaptItemTypesToArray(itemType, additionalitemTypes));

    /// <summary>
    /// Throws ArgumentException when the raft is missing, unlike DeleteItem, which returns
    /// silently. The content is written to the item and committed at once.
    /// </summary>
    public void WriteItem(RaftItemId itemId, string content)
    {
        var raft = this.GetRaft(itemId)
            ?? throw new ArgumentException($"Raft for item \"{itemId}\" was not found.");

        raft.WriteRaftItem(itemId.ItemType, itemId.ItemName, content);
        raft.Commit(UserContext.Current?.UserInfo);
    }

    public void WriteItem(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string contents)
    {
        var id = RaftItemId.Parse(itemType, applicationId, appRelativeId);
        this.WriteItem(id, contents);
    }

    public async Task WriteItemAsync(RaftItemId itemId, string content)
    {
        var raft = this.GetRaft(itemId)
            ?? throw new ArgumentException($"Raft for item \"{itemId}\" was not found.");

        await raft.WriteRaftItemAsync(itemId.ItemType, itemId.ItemName, content).ConfigureAwait(false);
        await raft.CommitAsync(UserContext.Current?.UserInfo).ConfigureAwait(false);
    }

    public Task WriteItemAsync(RaftItemType itemType, ApplicationId applicationId, string appRelativeId, string contents)
    {
        var id = RaftItemId.Parse(itemType, applicationId, appRelativeId);
        return this.WriteItemAsync(id, contents);
    }


    /// <summary>
    /// Disposes each cached raft and empties the dictionary, so a later GetRaft call would create a
    /// new raft.
    /// </summary>
    public void Dispose()
    {
        if (!this.disposed)
        {
            foreach(var r in this.rafts.Values)
            {
                r.Dispose();
            }
            this.rafts.Clear();
            this.disposed = true;
        }
    }

    //============================== Internals ===================
    
    private RaftItemLoadResults GetItemInternal(RaftItemId itemId, string? version = null)
    {
        // Any exception raised while building or reading the raft becomes a failed result carrying
        // its message, so callers check the result rather than catch.
        try
        {
            var raft = this.GetRaft(itemId);

            if (raft is null)
            {
                return new RaftItemLoadResults(itemId, $"Raft for item \"{itemId}\" was not found.");
            }

            // A null, empty or whitespace version reads the item through the overload without a
            // version; any other text is passed on as the requested version.
            var raftItem = string.IsNullOrWhiteSpace(version) 
                ? raft.GetRaftItem(itemId.ItemType, itemId.ItemName)
                : raft.GetRaftItem(itemId.ItemType, itemId.ItemName, version);

            if(raftItem is null)
            {
                return new RaftItemLoadResults(itemId, $"Item \"{itemId}\" was not found.");
            }

            if (raftItem is DatabaseRaftItem2 dbr)
            {
                // DatabaseRaft is global, so we need to use the ApplicationId from the DatabaseRaftItem.
                return new RaftItemLoadResults(raft, dbr.ApplicationId, dbr);
            }

            return new RaftItemLoadResults(raft, itemId.ApplicationId, raftItem);
        }
        catch (Exception ex)
        {
            return new RaftItemLoadResults(itemId, ex.Message);
        }
    }
    /// <summary>
    /// Mirrors GetItemInternal but awaits the raft reads. GetRaft itself still runs synchronously
    /// and may block while a raft synchronizes.
    /// </summary>
    private async Task<RaftItemLoadResults> GetItemInternalAsync(RaftItemId itemId, string? version = null)
    {
        try
        {
            var raft = this.GetRaft(itemId);

            if (raft is null)
            {
                return new RaftItemLoadResults(itemId, $"Raft for item \"{itemId}\" was not found.");
            }

            var raftItem = string.IsNullOrWhiteSpace(version) 
                ? await raft.GetRaftItemAsync(itemId.ItemType, itemId.ItemName).ConfigureAwait(false)
                : await raft.GetRaftItemAsync(itemId.ItemType, itemId.ItemName, version).ConfigureAwait(false);

            if(raftItem is null)
            {
                return new RaftItemLoadResults(itemId, $"Item \"{itemId}\" was not found.");
            }
            
            if (raftItem is DatabaseRaftItem2 dbr)
            {
                // DatabaseRaft is global, so we need to use the ApplicationId from the DatabaseRaftItem.
                return new RaftItemLoadResults(raft, dbr.ApplicationId, dbr);
            }

            return new RaftItemLoadResults(raft, itemId.ApplicationId, raftItem);
        }
        catch (Exception ex)
        {
            return new RaftItemLoadResults(itemId, ex.Message);
        }
    }

    /// <summary>
    /// Worker to get items of various types, globally or at the application level.
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="itemTypes"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    private IEnumerable<RaftItemLoadResults> GetItemsInternal(ApplicationId applicationId, RaftItemType[] itemTypes)
    {
        // Because this method is an iterator, this check, the database query and all raft loading
        // run only when the caller starts enumerating, not when GetItemsInternal is called.
        if (itemTypes is null || itemTypes.Length == 0)
        {
            throw new ArgumentNullException(nameof(itemTypes));
        }

        //if the application is the global raft, then we need to go out to all rafts to get all items. This should only happen for *lists* as a direct raft id lookup 
        // should be signaled from the raft itself
        if (applicationId.IsGlobal)
        {
            // Each raft row is turned into a RaftId, and the list is materialized before any raft
            // is opened.
            var rafts = DB.Context.Default.Rafts_GetRafts()
                .Select(r => new RaftId(r.Raft_Id, r.Raft_Name)).ToList();

            foreach (var raftId in rafts)
            {
                // A raft the factory cannot build is skipped rather than failing the whole
                // listing.
                var raft = this.GetRaft(raftId);
                if (raft is null)
                {
                    continue;
                }

                // With several types the whole raft is read and filtered below. With one type the
                // raft is asked for that type only, and the filter below still applies.
                var items = itemTypes.Length > 1 
                    ? raft.GetRaftItems()
                    : raft.GetRaftItems(itemTypes[0]);

                foreach (var item in items)
                {
                    if (Array.IndexOf(itemTypes, item.ItemType) < 0)
                    {
                        continue;
                    }

                    // Global results carry the global application id passed in, not an id taken
                    // from the item.
                    yield return new RaftItemLoadResults(raft, applicationId, item);
                }
            }

            yield break;
        }

        // An application whose raft cannot be built yields no items.
        var appRaft = this.GetRaft(applicationId);

        if (appRaft is not null)
        {
            var items = itemTypes.Length > 1
                ? appRaft.GetRaftItems()
                : appRaft.GetRaftItems(itemTypes[0]);

            foreach (var item in items)
            {
                if (Array.IndexOf(itemTypes, item.ItemType) < 0)
                {
                    continue;
                }

                yield return new RaftItemLoadResults(appRaft, applicationId, item);
            }
        }
    }

    /// <summary>
    /// Unlike the iterator version, the argument check and the raft reads happen when the task
    /// runs, and each raft's items are read fully into a list before filtering.
    /// </summary>
    private async Task<IEnumerable<RaftItemLoadResults>> GetItemsInternalAsync(ApplicationId applicationId, RaftItemType[] itemTypes)
    {
        if (itemTypes is null || itemTypes.Length == 0)
        {
            throw new ArgumentNullException(nameof(itemTypes));
        }

        if (applicationId.IsGlobal)
        {
            var rafts = DB.Context.Default.Rafts_GetRafts()
                .Select(r => new RaftId(r.Raft_Id, r.Raft_Name)).ToList();

            // Starts empty and grows by one Concat per raft, so the filtering in Enumerate runs
            // only when the returned sequence is enumerated.
            IEnumerable<RaftItemLoadResults> items = [];
            foreach (var raftId in rafts)
            {
                var raft = this.GetRaft(raftId);
                if (raft is null)
                {
                    continue;
                }

                var raftItems = itemTypes.Length > 1
                    ? await raft.GetRaftItemsAsync().ToListAsync().ConfigureAwait(false)
                    : await raft.GetRaftItemsAsync(itemTypes[0]).ToListAsync().ConfigureAwait(false);

                items = items.Concat(Enumerate(raftItems, raft));
            }

            return items;
            
        }

        var appRaft = this.GetRaft(applicationId);

        if (appRaft is not null)
        {
            var items = itemTypes.Length > 1
                ? await appRaft.GetRaftItemsAsync().ToListAsync().ConfigureAwait(false)
                : await appRaft.GetRaftItemsAsync(itemTypes[0]).ToListAsync().ConfigureAwait(false);

            return Enumerate(items, appRaft);
        }

        return [];


        // Filters by itemTypes and wraps each match with its raft and the application id captured
        // from the enclosing call.
        IEnumerable<RaftItemLoadResults> Enumerate(IEnumerable<RaftItem2> items, RaftRepository2 raft)
        {
            foreach (var item in items)
            {
                if (Array.IndexOf(itemTypes, item.ItemType) < 0)
                {
                    continue;
                }

                yield return new RaftItemLoadResults(raft, applicationId, item);
            }
        }
    }

    /// <summary>
    /// For an application id, this builds both lazy sequences and returns application items first,
    /// then global ones; nothing is read until enumeration.
    /// </summary>
    private IEnumerable<RaftItemLoadResults> GetAllItemsForContextInternal(ApplicationId applicationId, RaftItemType[] itemTypes)
    {
        if (applicationId.IsGlobal)
        {
            return this.GetItemsInternal(ApplicationId.Global, itemTypes);
        }

        var globalItems = this.GetItemsInternal(ApplicationId.Global, itemTypes);
        var appItems = this.GetItemsInternal(applicationId, itemTypes);

        return appItems.Concat(globalItems);
    }
    /// <summary>
    /// Awaits the application listing before the global one, and application items come first in
    /// the result, as in the synchronous version.
    /// </summary>
    private async Task<IEnumerable<RaftItemLoadResults>> GetAllItemsForContextInternalAsync(ApplicationId applicationId, RaftItemType[] itemTypes)
    {
        if (applicationId.IsGlobal)
        {
            return await this.GetItemsInternalAsync(ApplicationId.Global, itemTypes).ConfigureAwait(false);
        }

        var appItems = await this.GetItemsInternalAsync(applicationId, itemTypes).ConfigureAwait(false);
        var globalItems = await this.GetItemsInternalAsync(ApplicationId.Global, itemTypes).ConfigureAwait(false);

        return appItems.Concat(globalItems);
    }

    /// <summary>
    /// A global item id selects a named raft through its RaftId, and any other id selects the
    /// application's own raft.
    /// </summary>
    private RaftRepository2? GetRaft(RaftItemId raftItemId) 
        => raftItemId.ApplicationId.IsGlobal ? this.GetRaft(raftItemId.RaftId) : this.GetRaft(raftItemId.ApplicationId);


    /// <summary>
    /// Gets or builds the Server Raft
    /// </summary>
    /// <returns>The Server Raft otherwise null.</returns>
    /// <exception cref="ArgumentException"></exception>
    private RaftRepository2? GetRaft(ApplicationId applicationId)
    {
        // Application rafts need a real application; global rafts must be reached through
        // GetRaft(RaftId).
        if (applicationId.IsGlobal)
        {
            throw new ArgumentException("Cannot create application raft for global application.");
        }

        // The null name marks an application key, so equality then rests on the application id.
        return this.GetRaft(new RaftKey(applicationId, null!));
    }


    /// <summary>
    /// Gets or builds a global raft
    /// </summary>
    /// <param name="raftId"></param>
    /// <returns></returns>
    private RaftRepository2? GetRaft(RaftId raftId)
        => this.GetRaft(new RaftKey(ApplicationId.Global, raftId.Name));

    /// <summary>
    /// Gets or builds the raft based on the key
    /// </summary>
    /// <param name="key"></param>
    /// <returns>The raft or null</returns>
    private RaftRepository2? GetRaft(RaftKey key)
    {
        // The lock makes lookup, creation, caching and the optional synchronization one step, so
        // two threads asking for the same key get one raft. It also holds other callers while a
        // synchronization runs.
        lock (this.rafts)
        {
            if(this.rafts.TryGetValue(key, out RaftRepository2? raft))
            {
                return raft;
            }

            if (key.IsGlobal)
            {
                raft = Factory.CreateRaft(new RaftId(key.RaftName));
            }
            else
            {
                raft = Factory.CreateApplicationRaft(key.ApplicationId);
            }

            // A null from the factory is not cached, so a later request for the same key tries to
            // create the raft again.
            if (raft is null)
            {
                return null;
            }

            // The raft is cached before synchronizing, so if synchronization throws, the exception
            // leaves this call while the raft stays cached for later calls.
            this.rafts.Add(key, raft);
            
            if(this.fetch 
                && raft is ISyncRaft isr)
            {
                // Blocks on the asynchronous synchronization, which is why the constructor's
                // remarks warn that it can take seconds per raft.
                isr.SynchronizeAsync().GetAwaiter().GetResult();
            }

            return raft;
        }
    }


    /// <summary>
    /// For example, X with additional types [Y, Z] gives [X, Y, Z]. Null or empty additional types
    /// give [X], and duplicates are kept.
    /// </summary>
    static RaftItemType[] AdaptItemTypesToArray(RaftItemType itemType, RaftItemType[] additionalItemTypes)
    {
        // build an array of item types for filtering
        if (additionalItemTypes != null && additionalItemTypes.Length > 0)
        {
            var newArr = new RaftItemType[additionalItemTypes.Length + 1];
            newArr[0] = itemType;
            Array.Copy(additionalItemTypes, 0, newArr, 1, additionalItemTypes.Length);
            
            return newArr;
        }
        return [itemType];
    }
}
