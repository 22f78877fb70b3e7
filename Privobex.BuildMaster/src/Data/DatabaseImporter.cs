/*
 * Restores a database from an export archive made of a 16-byte header GUID, a 32-byte SHA-256 of
 * the rest of the file, and a Brotli-compressed JSON document. The JSON is read token by token. An
 * "info" object is checked against the running application's name and version. Each entry under
 * "tables" then supplies a "columns" list, which picks a ColumnInfo converter per column, and a
 * "data" array of positional rows, which are streamed into PostgreSQL with binary COPY.
 * Truncation, loading and identity resets all run in one transaction, so a failure rolls the
 * database back. Progress goes to a shared log that callers can poll or subscribe to.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Data;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Privobex.BuildMaster.Data.Models;
using Privobex.IO;
using Npgsql;

#nullable enable

namespace Privobex.BuildMaster.Data;

public static class DatabaseImporter
{
    /// <summary>
    /// Expected value of the first 16 bytes of an archive, so any other file is rejected before a
    /// database change is made.
    /// </summary>
    public static readonly Guid Header = new("16B6EE9D-6364-49AA-BA3D-BD61A21ECB2B");
    /// <summary>
    /// Shared text log. It is locked on every access because Log may run on the background import
    /// task while GetLog is called from another thread.
    /// </summary>
    private static readonly StringBuilder log = new();
    private delegate void ColumnCopier(ref Utf8JsonReader reader, NpgsqlBinaryImporter importer);

    /// <summary>
    /// Tables left alone both when truncating and when importing, so their current rows survive.
    /// Tables whose names start with "__" get the same treatment in both places.
    /// </summary>
    private static readonly FrozenSet<string> IgnoredTables = new[] {
        "VariableValueRenderers",
        "SetupTemplates",
        "IssueSources",
        "RepositoryMonitorStates",
        "Deployables",
        "DeployableDependencies",
        "DeployablesImported",
        "ReleaseDeployables",
        "Webhooks"
    }.ToFrozenSet();

    /// <summary>
    /// Set to true once the header has been accepted and just before the import starts, in either
    /// run mode.
    /// </summary>
    public static bool ImportInProgress { get; private set; }

    /// <summary>
    /// Called synchronously on the importing thread with each message, before that message is
    /// appended to the shared log.
    /// </summary>
    public static Action<string>? LogMessageHandler { get; set; } = null;

    public static string GetLog()
    {
        lock (log)
            return log.ToString();
    }

    /// <summary>
    /// Checks the header on the calling thread, so a wrong file throws FormatException here and the
    /// database is untouched. The open stream and connection are then handed to ImportInternal,
    /// which disposes of them. With runDirect false the import runs as a detached task and this
    /// method returns at once.
    /// </summary>
    public static void BeginImport(string fileName, bool runDirect = false)
    {
        var archive = File.OpenRead(fileName);
        // IncludeErrorDetail makes server errors carry row details, which then reach the log
        // through the failure message.
        var csb = new NpgsqlConnectionStringBuilder(SharedConfig.PostgresConnectionString)
        {
            IncludeErrorDetail = true
        };
        var conn = new NpgsqlConnection(csb.ToString());
        conn.Open();

        Guid header = default;
        // ReadExactly throws EndOfStreamException if the file is shorter than 16 bytes.
        var headerBytes = new byte[16]; archive.ReadExactly(headerBytes); header = new Guid(headerBytes);
        if (header != Header)
            throw new FormatException("File is not a valid database export.");

        ImportInProgress = true;
        if (runDirect)
        {
            ImportInternal(archive, conn, runDirect);
        }
        else
        {
            // The task is not awaited, so a failure here is seen only through the log and the
            // process restart in ImportInternal.
            _ = Task.Factory.StartNew(() => ImportInternal(archive, conn, runDirect));
        }
    }

    /// <summary>
    /// Verifies the checksum, then the info block, then copies each table, and always disposes of
    /// the stream and connection at the end. In background mode it finally restarts the process,
    /// whether the import succeeded or failed.
    /// </summary>
    private static void ImportInternal(Stream archive, NpgsqlConnection npgsqlConnection, bool runDirect)
    {
        try
        {
            var checksum = new byte[32];
            archive.ReadExactly(checksum);

            // HashData reads from the current position to the end of the stream. After the 16-byte
            // header and 32-byte checksum that position is 48, so the hash covers only the
            // compressed payload.
            var expected = System.Security.Cryptography.SHA256.HashData(archive);
            if (!checksum.AsSpan().SequenceEqual(expected))
                throw new FormatException("Database export is corrupt: content hash mismatch.");

            // Reset the data stream back to just after the header
            archive.Position = 48;

            // leaveOpen keeps the archive open so that the outer finally stays the single owner
            // that disposes of it.
            using var dataStream = new BrotliStream(archive, CompressionMode.Decompress, leaveOpen: true);
            var reader = new Utf8JsonStreamReader(dataStream);

            // The root properties must come in a fixed order, "info" first and then "tables". An
            // export with them in another order is rejected.
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                throw new FormatException("Expected root JSON object.");
            if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("info"u8))
                throw new FormatException("Expected info property on root JSON object.");

            var infoValue = reader.ParseValue();
            if (infoValue.ValueKind != JsonValueKind.Object)
                throw new FormatException("Expected object in info property.");

            var product = infoValue.GetProperty("product").ToString();
            // Versions must match exactly, and Version compares unset parts too: "1.2" has Build
            // -1 while "1.2.0" has Build 0, so the two are not equal.
            var version = Version.Parse(infoValue.GetProperty("version").ToString());
            var timestamp = infoValue.GetProperty("timestamp").GetDateTime();
            // If this is "sqlserver", ColumnInfo.Create picks the conversions for SQL Server data
            // below.
            var database = infoValue.GetProperty("database").ToString();

            // A mismatch throws before the transaction starts, so no table has been changed yet.
            if (product != PrivobexLib.ApplicationName || version != PrivobexLib.ApplicationVersion)
                throw new InvalidOperationException($"Archive product/version mismatch: expected {PrivobexLib.ApplicationName} {PrivobexLib.ApplicationVersion}, archive is {product} {version}");

            if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("tables"u8))
                throw new FormatException("Expected tables property on root JSON object.");
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                throw new FormatException("Expected object in tables property.");

            // Every statement below runs in this transaction. If an exception is thrown before
            // Commit, disposing of it rolls back the truncation and all copied rows.
            var transaction = npgsqlConnection.BeginTransaction();
            try
            {
                Log("Disabling foreign keys and triggers...");
                // With session_replication_role set to replica, ordinary triggers are skipped,
                // including those that enforce foreign keys. That lets tables load in whatever
                // order the archive lists them.
                ToggleReplicaMode(npgsqlConnection, transaction, true);

                Log("Truncating tables...");
                TruncateTables(npgsqlConnection, transaction);

                // Ends when the reader reaches the EndObject that closes "tables".
                while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
                {
                    var tableName = reader.GetString();
                    // The reader is on the property name, so Skip consumes that table's entire
                    // value and the next Read lands on the following table name.
                    if (tableName.StartsWith("__") || IgnoredTables.Contains(tableName))
                    {
                        Log($"Skipping {tableName}...");
                        reader.Skip();
                        continue;
                    }

                    Log($"Importing {tableName}...");

                    if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
                        throw new FormatException($"Expected object in \"{tableName}\" property.");

                    if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("columns"u8))
                        throw new FormatException($"Missing \"columns\" property on \"{tableName}\" table.");
                    // The order of the columns array fixes the order of values in every row of
                    // "data".
                    var columns = ColumnInfo.Read(reader.ParseValue(), sqlserver: database == "sqlserver");

                    FrozenSet<string> uninclusedColumns = FrozenSet<string>.Empty;
                    // For tables listed in MigratedColumn.ExplicitDefinitions, archive columns
                    // whose names are not in that definition go into uninclusedColumns. For
                    // example, columns A, B and C with definitions A and C leave out B.
                    if (MigratedColumn.ExplicitDefinitions.TryGetValue(tableName, out var migratedColumns))
                    {
                        uninclusedColumns = columns.ExceptBy(migratedColumns.Select(e => e.Name), c => c.Name).Select(c => c.Name).ToFrozenSet();
                    }

                    // The COPY column list and the per-row writes below apply the same exclusion.
                    // Binary COPY needs exactly one field per listed column, in the same order.
                    using var importer = npgsqlConnection.BeginBinaryImport(
                        $"""COPY {QuoteIdentifier(tableName)} ({string.Join(',', columns.Where(c => !uninclusedColumns.Contains(c.Name)).Select(c => QuoteIdentifier(c.Name)))}) FROM STDIN (FORMAT BINARY)"""
                    );

                    if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || !reader.ValueTextEquals("data"u8))
                        throw new FormatException($"Missing \"data\" property on \"{tableName}\" table.");
                    if (!reader.Read() || reader.TokenType != JsonTokenType.StartArray)
                        throw new FormatException("Expected array in \"data\" property.");
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                    {
                        if (reader.TokenType != JsonTokenType.StartArray)
                            throw new FormatException("Expected array in \"data\" array.");

                        importer.StartRow();

                        foreach (var column in columns)
                        {
                            // Each value is read even for an excluded column, so that the reader
                            // stays aligned with the row. For excluded columns the token is simply
                            // not written.
                            if (!reader.Read())
                                throw new FormatException("Missing column data.");
                            if (!uninclusedColumns.Contains(column.Name))
                            {
                                // A JSON null becomes SQL NULL for every column type, so Copy is
                                // only reached with non-null tokens.
                                if (reader.TokenType == JsonTokenType.Null)
                                    importer.WriteNull();
                                else
                                    column.Copy(ref reader, importer);
                            }
                        }

                        // A row holding more values than there are columns fails here, because the
                        // extra value is read where the EndArray should be.
                        if (!reader.Read() || reader.TokenType != JsonTokenType.EndArray)
                            throw new FormatException("Expected end array after row.");
                    }

                    // Complete ends the COPY. Disposing of the importer without it would cancel
                    // that table's rows.
                    importer.Complete();

                    // Read the end of the table object.
                    reader.Read();
                }

                Log("Resetting identity columns...");
                // Rows keep their exported identity values, so each identity sequence has to be
                // moved past the largest loaded value.
                ResetIdentityColumns(npgsqlConnection, transaction);

                Log("Disabling foreign keys and triggers...");
                ToggleReplicaMode(npgsqlConnection, transaction, true);

                Log("Committing transaction...");
                transaction.Commit();

                Log("Import complete.");
            }
            finally
            {
                // Reached after Commit on success. On failure, disposing of the uncommitted
                // transaction rolls it back.
                transaction.Dispose();
            }
        }
        catch (Exception ex)
        {
            // The full exception, stack trace included, is logged and then rethrown. In background
            // mode the rethrow faults the detached task.
            Log($"Import failed: {ex}");
            throw;
        }
        finally
        {         
            archive.Dispose();
            npgsqlConnection.Dispose();
            if (!runDirect)
                RestartMan.RestartProcess(); // restart so that the web axps reset their connections
        }
    }


    /// <summary>
    /// Base for the per-type converters. Each subclass turns the reader's current JSON token into
    /// one binary COPY field for the column's PostgreSQL type.
    /// </summary>
    abstract class ColumnInfo(string name)
    {

        public string Name => name;

        /// <summary>
        /// Keeps the archive's column order, and throws FormatException if the value or any entry
        /// has the wrong shape.
        /// </summary>
        static public ColumnInfo[] Read(JsonElement element, bool sqlserver)
        {
            if (element.ValueKind != JsonValueKind.Array)
                throw new FormatException("Expected array in \"columns\" property.");

            var list = new List<ColumnInfo>();

            foreach (var subElement in element.EnumerateArray())
            {
                if (subElement.ValueKind != JsonValueKind.Object)
                    throw new FormatException("Expected object in \"columns\" array.");

                list.Add(Create(
                    subElement.GetProperty("name").GetString(),
                    subElement.GetProperty("type").GetString(),
                    sqlserver
                ));
            }

            return [.. list];
        }
        /// <summary>
        /// Arms are tried in order, so the name-based String cases must stay above the general one.
        /// For example, a SQL Server "Active_Indicator" column maps to a Y/N boolean, and
        /// "Detail_Value" maps to jsonb, typed String in other exports and Object in SQL Server
        /// ones. An unlisted type throws and aborts the whole import.
        /// </summary>
        static private ColumnInfo Create(string name, string type, bool sqlserver) => type switch
        {
            "System.Int32" => new Int32ColumnInfo(name),
            "System.Int64" => new Int64ColumnInfo(name),
            "System.String" when sqlserver && name.EndsWith("_Indicator") => new YNIndicatorColumnInfo(name),
            "System.String" when !sqlserver && name.Equals("Detail_Value") => new JsonbColumnInfo(name, sqlserver),
            "System.String" => new StringColumnInfo(name, sqlserver),
            "System.Byte[]" => new BinaryColumnInfo(name),
            "System.Boolean" => new BoolColumnInfo(name),
            "System.DateTime" => new DateTimeColumnInfo(name),
            "System.DateTimeOffset" => new DateTimeColumnInfo(name),
            "System.Decimal" => new DecimalColumnInfo(name),
            "System.Guid" => new GuidColumnInfo(name),
            "System.Object" when sqlserver && name.Equals("Detail_Value") => new JsonbColumnInfo(name, sqlserver),
            _ => throw new NotImplementedException(type + " column importer not implemented.")
        };


        public abstract Type Type { get; }
        public abstract void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer);

        private sealed class Int32ColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(int);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                // GetInt32 throws if the number does not fit in 32 bits, and that aborts the
                // import.
                importer.Write(reader.GetInt32());
            }
        }
        private sealed class Int64ColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(long);
            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                importer.Write(reader.GetInt64());
            }
        }
        private sealed class StringColumnInfo(string name, bool sqlServer) : ColumnInfo(name)
        {
            public override Type Type => typeof(string);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                // For SQL Server data, a one-character value in a column whose name ends in "Code"
                // is upper-cased, so "a" becomes "A". Any other value has its U+0000 characters
                // removed.
                var value = reader.GetString();
                if (sqlServer)
                {
                    // some installations contain the null character in sqlserver strings, which isnt allowed in postgres
                    if (Name.EndsWith("Code") && value?.Length == 1)
                        importer.Write(value.ToUpperInvariant());
                    else
                        importer.Write(value?.Replace("\u0000", ""));
                }
                else
                {
                    importer.Write(value);
                }
            }
        }
        /// <summary>
        /// SQL Server values for this column can be any JSON kind, and each is turned into valid
        /// jsonb text. The string abc is serialized to "\"abc\"" so that it stays a JSON string.
        /// Numbers, objects and arrays keep their raw text, which preserves numeric precision.
        /// </summary>
        private sealed class JsonbColumnInfo(string name, bool sqlServer) : ColumnInfo(name)
        {
            public override Type Type => typeof(string);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                if (sqlServer)
                {
                    var value = reader.ParseValue();
                    if (value.ValueKind == JsonValueKind.String)
                    {
                        importer.Write(System.Text.Json.JsonSerializer.Serialize(value.GetString()), npgsqlDbType: NpgsqlTypes.NpgsqlDbType.Jsonb);
                    }
                    else if (value.ValueKind == JsonValueKind.Number)
                    {
                        importer.Write(value.GetRawText(), npgsqlDbType: NpgsqlTypes.NpgsqlDbType.Jsonb);
                    }
                    else if (value.ValueKind == JsonValueKind.True)
                    {
                        importer.Write("true", npgsqlDbType: NpgsqlTypes.NpgsqlDbType.Jsonb);
                    }
                    else if (value.ValueKind == JsonValueKind.False)
                    {
                        importer.Write("false", npgsqlDbType: NpgsqlTypes.NpgsqlDbType.Jsonb);
                    }
                    else if (value.ValueKind == JsonValueKind.Null)
                    {
                        importer.WriteNull();
                    }
                    else
                    {
                        importer.Write(value.GetRawText(), npgsqlDbType: NpgsqlTypes.NpgsqlDbType.Jsonb);
                    }
                }
                else
                {
                    // Other exports already hold the JSON document as a string, which is passed
                    // through as jsonb text.
                    var value = reader.GetString();
                    importer.Write(value, npgsqlDbType: NpgsqlTypes.NpgsqlDbType.Jsonb);
                }
            }
        }
        private sealed class BinaryColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(byte[]);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                // The archive stores binary columns as base64 strings.
                importer.Write(reader.GetBytesFromBase64());
            }
        }
        private sealed class BoolColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(bool);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                importer.Write(reader.GetBoolean());
            }
        }
        private sealed class DateTimeColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(DateTime);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                // Timestamps read as local time are converted to UTC; all others are tagged as UTC
                // without conversion. Npgsql requires UTC kind when writing timestamptz.
                var value = reader.GetDateTime();
                importer.Write(value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value.SetKind(DateTimeKind.Utc));
            }
        }
        private sealed class DecimalColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(decimal);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                importer.Write(reader.GetDecimal());
            }
        }
        private sealed class GuidColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(Guid);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                // Guids are stored as strings. A malformed one makes Guid.Parse throw
                // FormatException.
                importer.Write(Guid.Parse(reader.GetString()));
            }
        }
        private sealed class YNIndicatorColumnInfo(string name) : ColumnInfo(name)
        {
            public override Type Type => typeof(bool);

            public override void Copy(ref Utf8JsonStreamReader reader, NpgsqlBinaryImporter importer)
            {
                // Only the exact text "Y" maps to true. "y", "N", an empty string or any other
                // value maps to false.
                importer.Write(reader.ValueTextEquals("Y"u8));
            }
        }
    }



    /// <summary>
    /// The handler runs first, outside the lock, so a slow handler does not block GetLog.
    /// </summary>
    private static void Log(string s)
    {
        LogMessageHandler?.Invoke(s);
        lock (log) 
            log.AppendLine(s);
    }

    /// <summary>
    /// Doubles any embedded quote and wraps the name in quotes, so My"Table becomes "My""Table".
    /// Quoting keeps the name case-sensitive, so archive table and column names must match the
    /// database exactly.
    /// </summary>
    private static string QuoteIdentifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    private static void ToggleReplicaMode(NpgsqlConnection conn, NpgsqlTransaction transaction, bool enabled)
    {
        // The setting applies to the whole session: replica when enabled is true, origin when it
        // is false.
        using var cmd = new NpgsqlCommand($"SET session_replication_role = {(enabled ? "replica" : "origin")}", conn, transaction);
        cmd.ExecuteNonQuery();
    }

    private static void TruncateTables(NpgsqlConnection conn, NpgsqlTransaction transaction)
    {
        var tables = GetTables();

        using var batch = new NpgsqlBatch(conn, transaction);

        // Uses the same filter as the import loop. RESTART IDENTITY resets the sequences, and
        // CASCADE also empties tables that reference these through foreign keys. All statements go
        // to the server together as one batch.
        foreach (var batchCommand in tables.Where(t => !t.StartsWith("__") && !IgnoredTables.Contains(t)).Select(t => new NpgsqlBatchCommand($"TRUNCATE TABLE {QuoteIdentifier(t)} RESTART IDENTITY CASCADE")))
            batch.BatchCommands.Add(batchCommand);

        batch.ExecuteNonQuery();

        List<string> GetTables()
        {
            var tables = new List<string>();
            // Only base tables in the public schema are listed, so views and other schemas are
            // never truncated.
            using var cmd = new NpgsqlCommand("SELECT table_name FROM INFORMATION_SCHEMA.TABLES WHERE table_schema = 'public' and table_type = 'BASE TABLE'", conn, transaction);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                tables.Add(reader.GetString(0));
            return tables;
        }
    }

    private static void ResetIdentityColumns(NpgsqlConnection nconn, NpgsqlTransaction transaction)
    {
        // ToList reads every row and closes the reader before GetMax and SetNextValue run. The
        // connection cannot run another command while a reader is open.
        foreach (var (table, column) in GetColumns().ToList())
        {
            // If the largest value is 250, the identity restarts at 251.
            var max = GetMax(table, column);
            if (max != null)
                SetNextValue(table, column, max.Value + 1);
        }
        IEnumerable<(string table_name, string column_name)> GetColumns()
        {
            using var cmd = new NpgsqlCommand(
                """
                SELECT table_name,
                       column_name
                  FROM information_schema.columns
                 WHERE is_identity = 'YES'
                """,
                nconn,
                transaction
            );

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                yield return (reader.GetString(0), reader.GetString(1));
        }

        void SetNextValue(string table, string column, long next)
        {
            using var cmd = new NpgsqlCommand(
                $"""
                ALTER TABLE {QuoteIdentifier(table)}
                ALTER COLUMN {QuoteIdentifier(column)}
                RESTART WITH {next}
                """,
                nconn,
                transaction
            );
            cmd.ExecuteNonQuery();
        }

        long? GetMax(string table, string column)
        {
            using var cmd = new NpgsqlCommand(
                $"""""
                SELECT MAX({QuoteIdentifier(column)}) FROM {QuoteIdentifier(table)} 
                """"",
                nconn,
                transaction
            );
            // MAX over an empty table returns DBNull, which becomes null here, so the identity of
            // that table is left as TRUNCATE ... RESTART IDENTITY set it.
            var result = cmd.ExecuteScalar();
            // Convert.ToInt64 accepts both int and bigint results of MAX.
            return result is null or DBNull ? null : Convert.ToInt64(result);
        }
    }
}
