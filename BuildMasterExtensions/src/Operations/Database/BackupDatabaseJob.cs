/*
 * Backs up a database as a remote job. The sending side writes the connection, database name and
 * backup path to a stream, and the executing side reads them back in the same order before running
 * the backup. The connection does the work through its IBackupRestore interface. No result travels
 * back: the response methods write nothing and return null.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;

#nullable disable

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

internal sealed class BackupDatabaseJob : Privobex.Agents.RemoteJob
{
    public DatabaseConnection DbConnection { get; set; }
    public string DatabaseName { get; set; }
    public string BackupPath { get; set; }

    public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
    {
        // The cast throws InvalidCastException if the resolved connection type does not implement
        // IBackupRestore, so only backup-capable connection types can run this job.
        var backupRestore = (IBackupRestore)this.DbConnection;
        // Relays messages the connection logs during the backup into this job's own log.
        this.DbConnection.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
        this.LogDebug($"Backing up {this.DatabaseName} database to {this.BackupPath}...");
        await backupRestore.BackupDatabaseAsync(this.DatabaseName, this.BackupPath, cancellationToken);
        this.LogInformation("Backup complete.");
        return null;
    }

    public override void Serialize(Stream stream)
    {
        // Field order here must match Deserialize exactly: connection first, then the two strings.
        SlimBinaryFormatter.Serialize(this.DbConnection, stream);
        var bw = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
        bw.Write(this.DatabaseName);
        bw.Write(this.BackupPath);
    }

    public override void Deserialize(Stream stream)
    {
        // Reads from the same stream position where Serialize left off.
        this.DbConnection = (DatabaseConnection)SlimBinaryFormatter.Deserialize(stream);
        var br = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
        this.DatabaseName = br.ReadString();
        this.BackupPath = br.ReadString();
    }

    /// <summary>
    /// Nothing is written, which matches DeserializeResponse returning null.
    /// </summary>
    public override void SerializeResponse(Stream stream, object result)
    {
    }

    public override object DeserializeResponse(Stream stream)
    {
        return null;
    }
}
