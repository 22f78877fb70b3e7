// Stand-in for the maker's database extensions, for PostgreSQL only: the database connection that change scripts and
// the database operations run on, handing on to Npgsql, and to pg_dump/pg_restore for backups.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Npgsql;
using Privobex.Extensibility.DatabaseConnections;

namespace Privobex.Extensions.Postgres;

/// <summary>
/// A PostgreSQL database reached through its connection string. The change scripts run on it are recorded in a
/// table of that database (<see cref="HistoryTableName"/>), failed ones too, so that none is run twice.
/// </summary>
[DisplayName("PostgreSQL")]
[Description("A PostgreSQL database: runs statements and change scripts (recorded in a table of the database), backs up and restores with pg_dump and pg_restore.")]
public sealed class PostgresDatabaseConnection : DatabaseConnection, IChangeScriptExecuter, IBackupRestore
{
    /// <summary>The table in the target database that records the change scripts run.</summary>
    public const string HistoryTableName = "__BuildMaster_DbSchemaChanges";

    public override async Task ExecuteQueryAsync(string query, CancellationToken cancellationToken)
    {
        using var connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false);
        this.LogDebug("Executing: " + query);
        using var command = new NpgsqlCommand(query, connection);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<ChangeScriptState> GetStateAsync(CancellationToken cancellationToken)
    {
        using var connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false);
        using (var exists = new NpgsqlCommand("SELECT to_regclass(@name) IS NOT NULL", connection))
        {
            exists.Parameters.AddWithValue("name", "\"" + HistoryTableName + "\"");
            if (!(bool)await exists.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))
                return new ChangeScriptState(false);
        }

        var scripts = new List<ChangeScriptExecutionRecord>();
        using var command = new NpgsqlCommand($"SELECT \"Script_Id\", \"Numeric_Release_Number\", \"Script_Guid\", \"Script_Name\", \"Executed_Date\", \"Success_Indicator\" FROM \"{HistoryTableName}\" ORDER BY \"Executed_Date\"", connection);
        using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            scripts.Add(new ChangeScriptExecutionRecord(
                new ChangeScriptId(reader.GetInt32(0), reader.GetInt64(1), reader.IsDBNull(2) ? null : reader.GetGuid(2)),
                reader.GetString(3),
                reader.GetDateTime(4),
                reader.GetBoolean(5)
            ));
        }
        return new ChangeScriptState(true, 2, scripts);
    }

    public Task InitializeDatabaseAsync(CancellationToken cancellationToken)
    {
        return this.ExecuteQueryAsync(
            $"CREATE TABLE IF NOT EXISTS \"{HistoryTableName}\" (\"Script_Id\" integer NOT NULL, \"Numeric_Release_Number\" bigint NOT NULL, \"Script_Guid\" uuid, " +
            "\"Script_Name\" varchar NOT NULL, \"Executed_Date\" timestamptz NOT NULL, \"Success_Indicator\" boolean NOT NULL, \"Error_Text\" text)",
            cancellationToken
        );
    }

    /// <summary>
    /// Runs the script and records it; a script that fails is recorded as failed and its error logged (not thrown),
    /// as the callers read failures from the log.
    /// </summary>
    public async Task ExecuteChangeScriptAsync(ChangeScriptId scriptId, string scriptName, string scriptText, CancellationToken cancellationToken)
    {
        this.LogInformation($"Executing change script {scriptName}...");
        string error = null;
        try
        {
            await this.ExecuteQueryAsync(scriptText, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is NpgsqlException)
        {
            error = ex.Message;
            this.LogError($"Change script {scriptName} failed: {ex.Message}");
        }

        using var connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false);
        using var command = new NpgsqlCommand(
            $"INSERT INTO \"{HistoryTableName}\" (\"Script_Id\", \"Numeric_Release_Number\", \"Script_Guid\", \"Script_Name\", \"Executed_Date\", \"Success_Indicator\", \"Error_Text\") " +
            "VALUES (@id, @release, @guid, @name, @date, @success, @error)",
            connection
        );
        command.Parameters.AddWithValue("id", scriptId.ScriptId);
        command.Parameters.AddWithValue("release", scriptId.LegacyReleaseSequence);
        command.Parameters.AddWithValue("guid", (object)scriptId.Guid ?? DBNull.Value);
        command.Parameters.AddWithValue("name", scriptName);
        command.Parameters.AddWithValue("date", DateTime.UtcNow);
        command.Parameters.AddWithValue("success", error == null);
        command.Parameters.AddWithValue("error", (object)error ?? DBNull.Value);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        if (error == null)
            this.LogInformation($"Change script {scriptName} executed.");
    }

    /// <summary>Writes the database to the file in pg_dump's custom format.</summary>
    public Task BackupDatabaseAsync(string databaseName, string destinationPath, CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        return this.RunToolAsync("pg_dump", $"--format=custom --file={Quote(destinationPath)} {Quote(databaseName)}", cancellationToken);
    }

    /// <summary>Restores a pg_dump file into the database, which is created when it does not exist; objects the file holds are replaced.</summary>
    public async Task RestoreDatabaseAsync(string databaseName, string sourcePath, CancellationToken cancellationToken)
    {
        using (var connection = await this.OpenAsync(cancellationToken).ConfigureAwait(false))
        {
            using var exists = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @name", connection);
            exists.Parameters.AddWithValue("name", databaseName);
            if ((long)await exists.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) == 0)
            {
                this.LogInformation($"Creating database {databaseName}...");
                using var create = new NpgsqlCommand("CREATE DATABASE \"" + databaseName.Replace("\"", "\"\"") + "\"", connection);
                await create.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        await this.RunToolAsync("pg_restore", $"--clean --if-exists --no-owner --dbname={Quote(databaseName)} {Quote(sourcePath)}", cancellationToken).ConfigureAwait(false);
    }

    private async Task<NpgsqlConnection> OpenAsync(CancellationToken cancellationToken)
    {
        var connection = new NpgsqlConnection(this.ConnectionString);
        connection.Notice += (s, e) => this.LogInformation(e.Notice.MessageText);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    /// <summary>Runs PostgreSQL's own tool (of the newest version installed, else from PATH) against the connection's server.</summary>
    private async Task RunToolAsync(string tool, string arguments, CancellationToken cancellationToken)
    {
        var builder = new NpgsqlConnectionStringBuilder(this.ConnectionString);
        var path = Directory.Exists("/usr/lib/postgresql")
            ? Directory.GetDirectories("/usr/lib/postgresql").Select(d => Path.Combine(d, "bin", tool)).Where(File.Exists).OrderByDescending(p => p.Length).ThenByDescending(p => p).FirstOrDefault()
            : null;
        var startInfo = new ProcessStartInfo(path ?? tool, $"--host={Quote(builder.Host)} --port={builder.Port} --no-password {(builder.Username != null ? "--username=" + Quote(builder.Username) + " " : "")}{arguments}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        if (builder.Password != null)
            startInfo.EnvironmentVariables["PGPASSWORD"] = builder.Password;

        this.LogDebug($"Running {startInfo.FileName} {startInfo.Arguments}");
        using var process = new Process { StartInfo = startInfo };
        process.OutputDataReceived += (s, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) this.LogInformation(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) this.LogWarning(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        using (cancellationToken.Register(() => { try { process.Kill(); } catch (InvalidOperationException) { } }))
            await Task.Run(() => process.WaitForExit()).ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"{tool} exited with code {process.ExitCode}.");
    }

    private static string Quote(string value) => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
}
