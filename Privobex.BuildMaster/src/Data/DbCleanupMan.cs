/*
 * Gives one database connection with one open transaction per instance, on PostgreSQL or SQL
 * Server depending on shared configuration, for listing tables with their row counts and sizes and
 * for dropping the tables named in LegacyTables. Callers get an instance from Create, run
 * GetAllTableRowsAsync or StrikeLegacyTablesAsync, then call CompleteAsync to commit or
 * RollbackAsync to undo, and finally Dispose. After the commit, CompleteAsync runs per-table
 * maintenance over cleanedTables on the same connection, outside the transaction. Messages sent to
 * the instance as an ILogSink are passed on to MessageLogged subscribers.
 */
using Privobex.Diagnostics;
using Microsoft.Data.SqlClient;
using Npgsql;

#nullable enable

namespace Privobex.BuildMaster.Data;

#pragma warning disable BMEE0006 // Types and members should be deprecated

/// <summary>
/// <b>NOTICE: For Internal Use Only</b> Provides database cleanup operations.
/// </summary>
public abstract class DbCleanupMan : IDisposable, ILogSink
{
    /// <summary>
    /// Membership in this array decides TableInfo.Legacy, and each name's position sets the order
    /// in which tables are dropped.
    /// </summary>
    public static readonly string[] LegacyTables = [];

    /// <summary>
    /// Being private, this constructor lets only the nested subclasses derive, so Create is the
    /// only way to get an instance.
    /// </summary>
    private DbCleanupMan()
    {
    }

    /// <summary>
    /// Creates a new instance of <see cref="DbCleanupMan"/>.
    /// </summary>
    /// <returns>Database cleanup manager.</returns>
    public static DbCleanupMan Create() => SharedConfig.PostgresEnabled ? new PostgresDbCleanupMan() : new SqlServerDbCleanupMan();

    /// <summary>
    /// Commits the cleanup transaction.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    public abstract Task CompleteAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Rolls back the cleanup transaction.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    public abstract Task RollbackAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets row counts and sizes for each table.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of table row counts and sizes.</returns>
    public abstract Task<List<TableInfo>> GetAllTableRowsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// DROPs legacy tables.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    public abstract Task StrikeLegacyTablesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Disposes the transaction before the connection; work that was never committed is rolled back
    /// when the transaction is disposed.
    /// </summary>
    public abstract void Dispose();

    void ILogSink.Log(IMessage message)
    {
        // Exception is filled only when the message also implements IDetailedMessage and is null
        // otherwise; with no subscribers nothing happens.
        this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData, (message as IDetailedMessage)?.Exception));
    }
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    /// <summary>
    /// Legacy is recomputed on each read by looking up Name in LegacyTables.
    /// </summary>
    public sealed record TableInfo(string Name, long Rows, long Size) { public bool Legacy => LegacyTables.Contains(this.Name); }

    private sealed class PostgresDbCleanupMan : DbCleanupMan
    {
        private readonly NpgsqlConnection conn = new(SharedConfig.PostgresConnectionString);
        private readonly NpgsqlTransaction transaction;
        private readonly List<string> cleanedTables = [];

        public PostgresDbCleanupMan()
        {
            // The connection is opened synchronously and the transaction begins here, so every
            // later command shares it; a connection failure is thrown from Create.
            this.conn.Open();
            this.transaction = this.conn.BeginTransaction();
        }

        public override async Task<List<TableInfo>> GetAllTableRowsAsync(CancellationToken cancellationToken = default)
        {
            // Statistics come from DatabaseMan rather than through this instance's connection or
            // transaction; a null result yields an empty list, which makes StrikeLegacyTablesAsync
            // do nothing.
            var db_info = await DatabaseMan.GetDatabaseInfoAsync(cancellationToken);
            return db_info is not null
                ? [.. db_info.TableStats.Select(t => new TableInfo(t.Name, t.LiveTuples, t.Size))]
                : [];
        }

        public override async Task StrikeLegacyTablesAsync(CancellationToken cancellationToken = default)
        {
            // Each name is quoted as an identifier with inner quotes doubled, so a"b becomes
            // "a""b".
            var empty_legacy_table_names = (await this.GetAllTableRowsAsync(cancellationToken))
                .Where(t => t.Legacy)
                .OrderBy(t => LegacyTables.IndexOf(t.Name))
                .Select(t => $"\"{t.Name.Replace("\"", "\"\"")}\"")
                .ToList();

            if (empty_legacy_table_names.Count == 0)
                return;

            // One statement drops all matched tables; CASCADE also drops objects that depend on
            // them, and the drop stays undoable until the transaction commits.
            using var cmd = new NpgsqlCommand("DROP TABLE IF EXISTS " + string.Join(", ", empty_legacy_table_names) + " CASCADE", this.conn, this.transaction); // net48: DbCommand has no DisposeAsync
            await cmd.ExecuteNonQueryAsync(cancellationToken);
        }

        public override async Task CompleteAsync(CancellationToken cancellationToken)
        {
            // The commit comes first because PostgreSQL refuses VACUUM inside a transaction block,
            // so the commands below are run without the transaction.
            await this.transaction.CommitAsync(cancellationToken);
            foreach (var table in this.cleanedTables)
            {
                // CommandTimeout is in seconds, so each VACUUM ANALYZE may run for up to 1000
                // seconds.
                using var cmd = new NpgsqlCommand("VACUUM ANALYZE \"" + table.Replace("\"", "\"\"") + "\"", this.conn)
                {
                    CommandTimeout = 1000
                };
                await cmd.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public override Task RollbackAsync(CancellationToken cancellationToken) => this.transaction.RollbackAsync(cancellationToken);

        public override void Dispose()
        {
            this.transaction.Dispose();
            this.conn.Dispose();
        }

        private sealed record IdReference(string Table, string Column, string ConstraintName, string ConstraintDefinition);

    }

    private sealed class SqlServerDbCleanupMan : DbCleanupMan
    {
        private readonly SqlConnection conn = new(SharedConfig.ConnectionString);
        private readonly SqlTransaction transaction;

        private readonly List<string> cleanedTables = [];

        public SqlServerDbCleanupMan()
        {
            this.conn.Open();
            this.transaction = this.conn.BeginTransaction();
        }

        public override async Task<List<TableInfo>> GetAllTableRowsAsync(CancellationToken cancellationToken = default)
        {
            // Sums partition rows and allocation pages over all indexes of each table, with 8192
            // bytes per page; 10 pages give a Size of 81920. Because grouping is by schema and
            // table name, same-named tables in two schemas come back as two entries with the same
            // Name.
            string sql = @"SELECT t.Name AS name,
       SUM(p.rows) AS rows, 
       SUM(a.total_pages) * 8192 AS total
  FROM sys.tables t
       JOIN sys.indexes i ON t.OBJECT_ID = i.object_id
       JOIN sys.partitions p ON i.object_id = p.OBJECT_ID AND i.index_id = p.index_id
       JOIN sys.allocation_units a ON p.partition_id = a.container_id
       JOIN sys.schemas s ON t.schema_id = s.schema_id
 GROUP BY t.Name, s.Name
 ORDER BY s.Name, t.Name";

            using var cmd = new SqlCommand(sql, this.conn, this.transaction); // net48: DbCommand has no DisposeAsync
            var tables = new List<TableInfo>();
            using var reader = await cmd.ExecuteReaderAsync(cancellationToken); // net48: DbCommand has no DisposeAsync
            while (await reader.ReadAsync(cancellationToken))
            {
                tables.Add(new(reader.GetString(0), reader.GetInt64(1), reader.GetInt64(2)));
            }
            return tables;
        }

        public override async Task StrikeLegacyTablesAsync(CancellationToken cancellationToken = default)
        {
            var empty_legacy_tables = (await this.GetAllTableRowsAsync(cancellationToken))
                .Where(t => t.Legacy)
                .OrderBy(t => LegacyTables.IndexOf(t.Name))
                .ToList();

            if (empty_legacy_tables.Count == 0)
                return;

            foreach (var table in empty_legacy_tables)
            {
                // One DROP per table, in LegacyTables order, with any ] in the name doubled inside
                // the brackets; there is no IF EXISTS, so only tables found by the query above are
                // dropped.
                using var cmd = new SqlCommand("DROP TABLE [" + table.Name.Replace("]", "]]") + "]", this.conn, this.transaction); // net48: DbCommand has no DisposeAsync
                await cmd.ExecuteNonQueryAsync(cancellationToken);
            }
        }
        public override Task RollbackAsync(CancellationToken cancellationToken = default) => this.transaction.RollbackAsync(cancellationToken);

        public override async Task CompleteAsync(CancellationToken cancellationToken = default)
        {
            // Statistics are updated after the commit, on the connection alone, each command
            // allowed 1000 seconds.
            await this.transaction.CommitAsync(cancellationToken);
            // Let's update statisitcs as well.
            foreach (var table in this.cleanedTables)
            {
                using var cmd = new SqlCommand("UPDATE STATISTICS [" + table.Replace("]", "]]") + "]", this.conn)
                {
                    CommandTimeout = 1000
                };
                await cmd.ExecuteNonQueryAsync(cancellationToken);
            }
        }

        public override void Dispose()
        {
            this.transaction.Dispose();
            this.conn.Dispose();
        }
    }
}
#pragma warning restore BMEE0006 // Types and members should be deprecated
