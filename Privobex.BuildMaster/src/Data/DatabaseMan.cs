using Npgsql;

#nullable enable

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Facts about the program's PostgreSQL database.
/// </summary>
public static class DatabaseMan
{
    /// <summary>
    /// The tables of the database's schema with their live row counts (as PostgreSQL's statistics
    /// hold them) and their sizes in bytes, indexes and TOAST included; null when the program's
    /// database is not PostgreSQL.
    /// </summary>
    public static async Task<DatabaseInfo?> GetDatabaseInfoAsync(CancellationToken cancellationToken = default)
    {
        if (!SharedConfig.PostgresEnabled)
            return null;

        await using var conn = new NpgsqlConnection(SharedConfig.PostgresConnectionString);
        await conn.OpenAsync(cancellationToken).ConfigureAwait(false);

        using var cmd = new NpgsqlCommand(
            "SELECT relname, n_live_tup, pg_total_relation_size(relid) FROM pg_stat_user_tables WHERE schemaname = current_schema() ORDER BY relname",
            conn);
        var tables = new List<TableStat>();
        using var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            tables.Add(new TableStat(reader.GetString(0), reader.GetInt64(1), reader.GetInt64(2)));

        return new DatabaseInfo(tables);
    }

    public sealed record DatabaseInfo(IReadOnlyList<TableStat> TableStats);
    public sealed record TableStat(string Name, long LiveTuples, long Size);
}
