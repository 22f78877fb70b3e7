using BlackBox;
using Privobex.Data;
using Privobex.Extensions;
using Privobex.Extensions.PackageSources;
using TableTypes = Privobex.BuildMaster.Data.TableTypes;

namespace Privobex.BuildMaster.Data;
#nullable enable

/// <summary>
/// Provides database access methods for BuildMaster.
/// </summary>
public static partial class DB
{
    /// <summary>
    /// Gets Raft items contained in this BuildMaster instance.
    /// </summary>
    /// <returns>Return value is a collection of RaftItems_Extended records.</returns>
    public static IList<Tables.RaftItems_Extended> Rafts_GetRaftItems(
        int? Raft_Id,
        int? Application_Id,
        int? RaftItemType_Code = null,
        string? RaftItem_Name = null
    )
    {
        // ToList forces the query to run and every row to be read here, so the caller gets a fully
        // loaded list that stays usable after the call returns.
        return Context.Default.Rafts_GetRaftItems(
            Raft_Id,
            Application_Id,
            RaftItemType_Code,
            RaftItem_Name
        )
        .ToList();
    }
    /// <summary>
    /// Gets Raft items contained in this BuildMaster instance.
    /// </summary>
    /// <returns>Return value is a collection of RaftItems_Extended records.</returns>
    public static Task<IList<Tables.RaftItems_Extended>> Rafts_GetRaftItemsAsync(
        int? Raft_Id,
        int? Application_Id,
        int? RaftItemType_Code = null,
        string? RaftItem_Name = null
    )
    {
        // Unlike the synchronous overload there is no ToList here; the context method already
        // returns the list type, so the task's result is passed on as is.
        return Context.Default.Rafts_GetRaftItemsAsync(
            Raft_Id,
            Application_Id,
            RaftItemType_Code,
            RaftItem_Name
        );
    }

    /// <summary>
    /// Gets Raft items contained in this BuildMaster instance that are also available to a particular application.
    /// </summary>
    /// <returns>Return value is a collection of RaftItems_Extended records.</returns>
    public static IList<Tables.RaftItems_Extended> Rafts_GetRaftItemsAccessibleToApplication(
        int? Application_Id,
        int? Raft_Id,
        int? RaftItemType_Code = null,
        string? RaftItem_Name = null
    )
    {
        // Application_Id comes first here, while Rafts_GetRaftItems takes Raft_Id first; with both
        // typed as nullable int, swapping them at a call site still compiles, so name the
        // arguments.
        return Context.Default.Rafts_GetRaftItemsAccessibleToApplication(
            Application_Id,
            Raft_Id,
            RaftItemType_Code,
            RaftItem_Name
        )
        .ToList();
    }
    /// <summary>
    /// Gets Raft items contained in this BuildMaster instance that are also available to a particular application.
    /// </summary>
    /// <returns>Return value is a collection of RaftItems_Extended records.</returns>
    public static Task<IList<Tables.RaftItems_Extended>> Rafts_GetRaftItemsAccessibleToApplicationAsync(
        int? Application_Id,
        int? Raft_Id,
        int? RaftItemType_Code = null,
        string? RaftItem_Name = null
    )
    {
        // Same argument order as the synchronous overload above: application first, then raft.
        return Context.Default.Rafts_GetRaftItemsAccessibleToApplicationAsync(
            Application_Id,
            Raft_Id,
            RaftItemType_Code,
            RaftItem_Name
        );
    }

    /// <summary>
    /// Gets all versions (latest to earliest) for a particular Raft item.
    /// </summary>
    /// <returns>Return value is a collection of RaftItemVersions records.</returns>
    public static IList<Tables.RaftItemVersions> Rafts_GetRaftItemVersions(
        int? RaftItem_Id
    )
    {
        // The result is copied into a list, so the latest-to-earliest order the procedure returns
        // is kept and the rows can be indexed and read more than once.
        return Context.Default.Rafts_GetRaftItemVersions(
            RaftItem_Id
        )
        .ToList();
    }
    /// <summary>
    /// Gets all versions (latest to earliest) for a particular Raft item.
    /// </summary>
    /// <returns>Return value is a collection of RaftItemVersions records.</returns>
    public static Task<IList<Tables.RaftItemVersions>> Rafts_GetRaftItemVersionsAsync(
        int? RaftItem_Id
    )
    {
        return Context.Default.Rafts_GetRaftItemVersionsAsync(
            RaftItem_Id
        );
    }

    /// <summary>
    /// Gets all Rafts referenced by this installation of BuildMaster.
    /// </summary>
    /// <returns>Return value is a collection of Rafts records.</returns>
    public static IList<Tables.Rafts> Rafts_GetRafts()
    {
        // This takes no filter, so it returns every raft row in one list; callers that need one
        // raft must filter the result themselves.
        return Context.Default.Rafts_GetRafts()
        .ToList();
    }
    /// <summary>
    /// Gets all Rafts referenced by this installation of BuildMaster.
    /// </summary>
    /// <returns>Return value is a collection of Rafts records.</returns>
    public static Task<IList<Tables.Rafts>> Rafts_GetRaftsAsync()
    {
        return Context.Default.Rafts_GetRaftsAsync();
    }

    /// <summary>
    /// Updates the database with discovered Raft item entries from a Raft item provider.
    /// </summary>
    public static void Rafts_RecordDiscoveredItems<TDiscoveredRaftItemEntry>(
        IEnumerable<TDiscoveredRaftItemEntry> DiscoveredRaftItemEntry_Table
    )
        where TDiscoveredRaftItemEntry : TableTypes.IDiscoveredRaftItemEntry
    {
        // The table-valued argument is passed through unread; the generic constraint only ensures
        // each element has the shape the procedure's table type expects.
        Context.Default.Rafts_RecordDiscoveredItems(
            DiscoveredRaftItemEntry_Table
        );
    }
    /// <summary>
    /// Updates the database with discovered Raft item entries from a Raft item provider.
    /// </summary>
    public static Task Rafts_RecordDiscoveredItemsAsync<TDiscoveredRaftItemEntry>(
        IEnumerable<TDiscoveredRaftItemEntry> DiscoveredRaftItemEntry_Table
    )
        where TDiscoveredRaftItemEntry : TableTypes.IDiscoveredRaftItemEntry
    {
        // The returned task is handed back without awaiting, so any database error surfaces when
        // the caller awaits it, not when this method is called.
        return Context.Default.Rafts_RecordDiscoveredItemsAsync(
            DiscoveredRaftItemEntry_Table
        );
    }

    /// <summary>
    /// Renames a Raft item.
    /// </summary>
    public static void Rafts_RenameRaftItem(
        int? RaftItem_Id,
        string? RaftItem_Name
    )
    {
        // Both values are passed through without checks here, so a null id or name reaches the
        // procedure as a database null.
        Context.Default.Rafts_RenameRaftItem(
            RaftItem_Id,
            RaftItem_Name
        );
    }
    /// <summary>
    /// Renames a Raft item.
    /// </summary>
    public static Task Rafts_RenameRaftItemAsync(
        int? RaftItem_Id,
        string? RaftItem_Name
    )
    {
        return Context.Default.Rafts_RenameRaftItemAsync(
            RaftItem_Id,
            RaftItem_Name
        );
    }
}
