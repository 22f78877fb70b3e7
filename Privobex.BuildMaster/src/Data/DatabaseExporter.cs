/*
 * Writes a database snapshot to a stream as a header, a 32-byte SHA-256 slot and a
 * Brotli-compressed JSON document. ExportDatabaseAsync chooses SQL Server or PostgreSQL from
 * SharedConfig. The matching method opens a connection and passes two command factories to
 * ExportTablesAsync, which lists the tables and streams every row into the shared Utf8JsonWriter.
 * After the writer and compressor are disposed, the hash of the compressed body is written back
 * into the slot, so the output stream must be readable and seekable.
 */
using System.Data.Common;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Npgsql;

namespace Privobex.BuildMaster.Data;

public static class DatabaseExporter
{
    /// <summary>
    /// The fixed offsets used below assume the stream starts at position 0 and that the header is
    /// 16 bytes long, placing the hash at 16 and the body at 48.
    /// </summary>
    public static async Task ExportDatabaseAsync(Stream output, CancellationToken cancellationToken)
    {
        output.Write(DatabaseImporter.Header.ToByteArray());
        output.Write(new byte[32]); // hash will be computed and written later

        // order of operations is important here: we want to initialize the compression stream and create a compressor
        // *before* we create our database connections to optimize the function of the compressor itself.

        var timestamp = DateTime.UtcNow;
        
        // leaveOpen keeps output usable for hashing afterwards. The writer is disposed before the
        // BrotliStream, so the JSON is flushed into it before its final block is written.
        using (var brotli = new BrotliStream(output, CompressionLevel.Optimal, leaveOpen: true))
        using (var writer = new Utf8JsonWriter(brotli, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping}))
        {
            writer.WriteStartObject();

            writer.WriteStartObject("info");
            writer.WriteString("product", PrivobexLib.ApplicationName);
            writer.WriteString("version", PrivobexLib.ApplicationVersion.ToString());
            writer.WriteString("timestamp", timestamp);
            // Uses the same test as the branch below, so the recorded name matches the path taken.
            // PostgreSQL is used only when it is enabled and has a non-empty connection string.
            writer.WriteString("database", string.IsNullOrEmpty(SharedConfig.PostgresConnectionString) || !SharedConfig.PostgresEnabled ? "sqlserver" : "postgresql");
            writer.WriteEndObject();

            writer.WriteStartObject("tables");

            if (string.IsNullOrEmpty(SharedConfig.PostgresConnectionString) || !SharedConfig.PostgresEnabled)
            {
                await ExportSqlServerDatabaseAsync(writer, SharedConfig.ConnectionString, cancellationToken);
            }
            else
            {
                await ExportPostgreSqlDatabaseAsync(writer, SharedConfig.PostgresConnectionString, cancellationToken);
            }

            writer.WriteEndObject();

            writer.WriteEndObject();
        }
        
        // compute hash now that output is fully written
        output.Position = 48;
        // This runs only after the using block ends, because only then has Brotli flushed every
        // compressed byte. HashData reads from position 48 to the end, and the result overwrites
        // the zero bytes reserved at offset 16.
        var hash = SHA256.HashData(output);
        output.Position = 16;
        output.Write(hash);
    }
    private static async Task ExportSqlServerDatabaseAsync(Utf8JsonWriter writer, string connectionString, CancellationToken cancellationToken)
    {
        using var conn = new SqlConnection(connectionString);
        await conn.OpenAsync(cancellationToken);
        // Under READ UNCOMMITTED the export takes no shared locks but may see uncommitted rows.
        // Both commands are bound to this transaction, which SqlClient requires while a local
        // transaction is pending.
        using var transaction = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
        // Table names are bracket-quoted with any ] doubled, so a table named a]b is queried as
        // [a]]b].
        await ExportTablesAsync(
            writer,
            () => new SqlCommand(@"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' ORDER BY TABLE_NAME", conn, transaction),
            t => new SqlCommand(@"SELECT * FROM [" + t.Replace("]", "]]") + "]", conn, transaction),
            cancellationToken
        );
    }
    private static async Task ExportPostgreSqlDatabaseAsync(Utf8JsonWriter writer, string connectionString, CancellationToken cancellationToken)
    {
        using var conn = new NpgsqlConnection(connectionString);
        await conn.OpenAsync(cancellationToken);
        // Only base tables in the public schema are listed, and names are double-quoted with
        // embedded quotes doubled.
        await ExportTablesAsync(
            writer,
            () => new NpgsqlCommand(@"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND TABLE_SCHEMA='public' ORDER BY TABLE_NAME", conn),
            t => new NpgsqlCommand(@"SELECT * FROM """ + t.Replace("\"", "\"\"") + @"""", conn),
            cancellationToken
        );
    }
    /// <summary>
    /// Every table name is read and its command disposed before any table is queried, so only one
    /// reader is open on the connection at a time. Each table becomes a property holding a columns
    /// array and a data array of rows in column order.
    /// </summary>
    private static async Task ExportTablesAsync(Utf8JsonWriter writer, Func<DbCommand> getTablesCommand, Func<string, DbCommand> getCommand, CancellationToken cancellationToken)
    {
        List<string?> tables = [];
        DbCommand getTables = getTablesCommand();
        try
        {
            using var reader = await getTables.ExecuteReaderAsync(System.Data.CommandBehavior.SequentialAccess, cancellationToken);

            while (await reader.ReadAsync(cancellationToken))
            {
                tables.Add(reader.GetString(0));
            }
        }
        finally { await getTables.DisposeAsync(); }
        
        foreach (var table in tables)
        {
            // The variable is reused for each table's command so that the finally block disposes
            // it.
            getTables = getCommand(table!);
            try 
            {
                // SequentialAccess requires columns to be read in ascending order, which the loops
                // below keep by reading each index once.
                using var reader = await getTables.ExecuteReaderAsync(System.Data.CommandBehavior.SequentialAccess, cancellationToken);

                writer.WriteStartObject(table!);

                int fields = reader.FieldCount;

                writer.WriteStartArray("columns");
                for (int a = 0; a < fields; a++)
                {
                    writer.WriteStartObject();
                    writer.WriteString("name", reader.GetName(a));
                    // Records the CLR type, e.g. System.Int32, not the database column type.
                    writer.WriteString("type", reader.GetFieldType(a).FullName);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();

                writer.WriteStartArray("data");
                while (await reader.ReadAsync(cancellationToken))
                {
                    writer.WriteStartArray();
                    for (int a = 0; a < fields; a++)
                    {
                        var value = reader.GetValue(a);
                        // A row (1, NULL, 'x') is written as [1,null,"x"].
                        if (value == null || Convert.IsDBNull(value))
                        {
                            writer.WriteNullValue();
                        }
                        // write typed values where possible to save space
                        else if (value is int ivalue)
                        {
                            writer.WriteNumberValue(ivalue);
                        }
                        else if (value is long lvalue)
                    	{
                    		writer.WriteNumberValue(lvalue);
                    	}
                        else if (value is string svalue)
                        {
                            writer.WriteStringValue(svalue);
                        }
                        else if (value is DateTime dtvalue)
                        {
                            // Utf8JsonWriter writes DateTime and DateTimeOffset values in ISO 8601
                            // form.
                            writer.WriteStringValue(dtvalue);
                        }
                        else if (value is byte[] barray)
                        {
                            writer.WriteBase64StringValue(barray);
                        }
                        else if (value is Guid guidval)
                        {
                            writer.WriteStringValue(guidval.ToString());
                        }
                        else if (value is bool bval)
                        {
                            writer.WriteBooleanValue(bval);
                        }
                        else if (value is decimal decVal)
                        {
                            writer.WriteNumberValue(decVal);
                        }
                        else
                        {
                            switch(value)
                            {
                                case DateTimeOffset dto:
                                    writer.WriteStringValue(dto);
                                    break;
                                default:
                                    // Any other type, such as short or double, ends the whole
                                    // export here with the stream only partly written.
                                    throw new NotImplementedException("Data type " + value.GetType().Name + " not implemented for export.");
                            }
                        }
                    }
                    writer.WriteEndArray();
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            }
            finally { await getTables.DisposeAsync(); }
        }
    }
}
