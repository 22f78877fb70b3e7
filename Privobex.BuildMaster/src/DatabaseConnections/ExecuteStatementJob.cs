/*
 * Runs one SQL statement through a database connection as a remote job. It sends the connection's
 * messages to the job log and disposes the connection afterwards. Serialize writes the connection
 * and then the statement, and Deserialize reads them back in that order. A null statement
 * therefore arrives as an empty string.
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

public sealed class ExecuteStatementJob : RemoteJob
{
    public DatabaseConnection DbConnection { get; set; }
    public string Statement { get; set; }

    public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
    {
        try
        {
            this.DbConnection.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            // Any query result is discarded, and no response data is sent back.
            await this.DbConnection.ExecuteQueryAsync(this.Statement, cancellationToken);

            return null;
        }
        finally
        {
            // This also runs when the statement fails or is cancelled.
            this.DbConnection?.Dispose();
        }
    }

    public override void Serialize(Stream stream)
    {
        SlimBinaryFormatter.Serialize(this.DbConnection, stream);
        var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
        writer.Write(this.Statement ?? string.Empty);
    }

    public override void Deserialize(Stream stream)
    {
        this.DbConnection = (DatabaseConnection)SlimBinaryFormatter.Deserialize(stream);
        var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
        this.Statement = reader.ReadString();
    }

    public override void SerializeResponse(Stream stream, object result)
    {
    }

    public override object DeserializeResponse(Stream stream)
    {
        return null;
    }
}
