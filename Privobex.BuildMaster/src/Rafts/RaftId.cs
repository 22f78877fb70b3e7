/*
 * Pairs a raft's numeric id with its name and fills in whichever was not supplied from two static
 * lookup caches built from the rafts table. Each cache is rebuilt in full from the database on any
 * miss. InvalidateCache clears both caches so the next lookup reloads.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Rafts;

/// <summary>
/// Encapsulates raft id and raft name in one object.
/// </summary>
public readonly struct RaftId
{
    private readonly int id;
    private readonly string? name;
    /// <summary>
    /// Case-insensitive name-to-id map shared by all instances; null until the first name lookup.
    /// </summary>
    private static Dictionary<string, int>? idLookup;
    private static SortedList<int, string>? nameLookup;

    public RaftId(int id) => this.id = id;
    public RaftId(string name) => this.name = name;
    public RaftId(int id, string name)
    {
        this.id = id;
        this.name = name;
    }
    /// <summary>
    /// Yields null when Id resolves to 0, meaning no positive id was given and the name was not
    /// found.
    /// </summary>
    public static implicit operator int?(RaftId id) => AH.NullIf(id.Id, 0);
    public static implicit operator string?(RaftId id) => id.Name;

    /// <summary>
    /// A positive stored id wins; otherwise the name is looked up, giving 0 when it is unknown.
    /// </summary>
    public int Id => (this.id > 0) ? this.id : TryGetId(this.name) ?? 0;
    public string? Name => string.IsNullOrEmpty(this.name) ? TryGetName(this.id) : this.name;
    /// <summary>
    /// False only when built with neither id nor name, as with default(RaftId).
    /// </summary>
    public bool Valid => !(this.id == 0 && this.name == null);
    public bool IsDefault => string.Equals(this.Name, RaftRepository2.DefaultName, StringComparison.OrdinalIgnoreCase);
    public static readonly RaftId DefaultRaftId = new(RaftRepository2.DefaultName);

    public static int? TryGetId(string? name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        // The field is copied to a local so that a concurrent InvalidateCache cannot null it
        // between the check and the use.
        var lookup = idLookup;
        if (lookup != null && lookup.TryGetValue(name, out var id))
            return id;

        // Any miss reloads every raft, so each lookup of an unknown name costs a database query.
        lookup = DB.Rafts_GetRafts().ToDictionary(r => r.Raft_Name, r => r.Raft_Id, StringComparer.OrdinalIgnoreCase);
        idLookup = lookup;

        return lookup.TryGetValue(name, out id) ? id : null;
    }
    public static string? TryGetName(int id)
    {
        if (id <= 0)
            return null;

        var lookup = nameLookup;
        if (lookup != null && lookup.TryGetValue(id, out var name))
            return name;

        // Same reload-on-miss pattern as TryGetId, keyed by id.
        lookup = DB.Rafts_GetRafts().ToSortedList(r => r.Raft_Id, r => r.Raft_Name);
        nameLookup = lookup;

        return lookup.TryGetValue(id, out name) ? name : null;
    }
    public static void InvalidateCache()
    {
        nameLookup = null;
        idLookup = null;
    }
    public override string ToString() => this.Name ?? string.Empty;
}
