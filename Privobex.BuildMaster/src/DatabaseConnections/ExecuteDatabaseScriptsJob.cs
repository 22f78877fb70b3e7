/*
 * Runs a list of SQL script files against a database connection, one after another, as a remote
 * job. Serialize sends only the connection and the file paths, and Deserialize reads them back in
 * the same order. ExecuteAsync therefore reads each file on the machine where it runs. The
 * connection's messages are sent to the job log, and the connection is disposed when execution
 * ends.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.Diagnostics;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;

namespace Privobex.BuildMaster.DatabaseConnections;

public sealed class ExecuteDatabaseScriptsJob : RemoteJob
{
    public DatabaseConnection DbConnection { get; set; }
    public string[] SqlScripts { get; set; }

    public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
    {
        try
        {
            this.DbConnection.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            foreach (string sqlScript in this.SqlScripts)
            {
                // Cancellation is checked before each file, so a query that has started is left to
                // the connection's handling of the token.
                cancellationToken.ThrowIfCancellationRequested();
                this.LogInformation("Executing " + sqlScript + "...");
                // The path is read here at execution time, so the file must exist where the job
                // runs.
                string script = File.ReadAllText(sqlScript);
                await this.DbConnection.ExecuteQueryAsync(script, cancellationToken);
            }

            return null;
        }
        finally
        {
            // This also runs when a script fails or the job is cancelled.
            this.DbConnection?.Dispose();
        }
    }

    public override void Serialize(Stream stream)
    {
        SlimBinaryFormatter.Serialize(this.DbConnection, stream);
        var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
        // The count comes first so that Deserialize can size its array before it reads each path.
        writer.Write(this.SqlScripts.Length);
        foreach (string sqlScript in this.SqlScripts)
        {
            writer.Write(sqlScript);
        }
    }

    public override void Deserialize(Stream stream)
    {
        this.DbConnection = (DatabaseConnection)SlimBinaryFormatter.Deserialize(stream);
        var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
        string[] sqlScripts = new string[reader.ReadInt32()];
        for (int index = 0; index < sqlScripts.Length; ++index)
        {
            sqlScripts[index] = reader.ReadString();
        }

        this.SqlScripts = sqlScripts;
    }

    public override void SerializeResponse(Stream stream, object result)
    {
    }

    public override object DeserializeResponse(Stream stream)
    {
        return null;
    }
}
