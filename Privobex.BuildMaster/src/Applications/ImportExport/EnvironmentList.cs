using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// The environments an import refers to by name, looked up by name (ignoring case) to their ids.
/// A name that does not exist is created when <c>createMissing</c> is set; otherwise it is an
/// error, so that nothing imported for a named environment lands unscoped.
/// </summary>
internal sealed class EnvironmentList
{
    private readonly DB.Context db;
    private readonly bool createMissing;
    private readonly Dictionary<string, int> ids;

    private EnvironmentList(DB.Context db, bool createMissing, Dictionary<string, int> ids)
    {
        this.db = db;
        this.createMissing = createMissing;
        this.ids = ids;
    }

    public static async Task<EnvironmentList> CreateAsync(DB.Context db, bool createMissing)
    {
        var ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var env in await db.Environments_GetEnvironmentsAsync().ConfigureAwait(false))
            ids[env.Environment_Name] = env.Environment_Id;

        return new EnvironmentList(db, createMissing, ids);
    }

    /// <summary>The id of the named environment; null for no name.</summary>
    public int? this[string name]
    {
        get
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (this.ids.TryGetValue(name, out int id))
                return id;

            if (!this.createMissing)
                throw new InvalidOperationException($"Environment \"{name}\" does not exist; create it or allow the import to create missing environments.");

            id = this.db.Environments_CreateOrUpdateEnvironment(Environment_Name: name) ?? throw new InvalidOperationException($"Environment \"{name}\" could not be created.");
            this.ids[name] = id;
            return id;
        }
    }
}
