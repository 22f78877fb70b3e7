/*
 * Restores a database from a backup file by running a job on the agent through a database
 * connection. The operation resolves the named connection and rejects providers that do not
 * implement IBackupRestore. It then builds a RestoreDatabaseJob holding the connection, database
 * name, resolved backup path and verbose flag, and hands it to the agent's remote job executer.
 * The job is serialized, executed with RestoreDatabaseAsync, and its log messages are forwarded
 * back to the operation. Serialize and Deserialize must write and read the fields in the same
 * order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Extensibility.Operations;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Database
{
    [DisplayName("Restore Database")]
    [Description("Uses a Database Connection to restore a database from a file on disk.")]
    [Tag("databases")]
    [ScriptAlias("Restore-Database")]
    public sealed class RestoreDatabaseOperation : DatabaseOperationBase
    {
        [Required]
        [ScriptAlias("Connection")]
        [DisplayName("Database connection")]
        [SuggestableValue(typeof(DatabaseConnectionNameSuggestionProvider))]
        public override string DatabaseConnectionName { get; set; }
        [Required]
        [ScriptAlias("From")]
        [DisplayName("From backup file")]
        public string BackupPath { get; set; }
        [Required]
        [ScriptAlias("Name")]
        [DisplayName("To database name")]
        [FieldEditMode(FieldEditMode.ServerFilePath)]
        public string DatabaseName { get; set; }
        [Category("Advanced")]
        [ScriptAlias("Verbose")]
        [DisplayName("Log database statements")]
        public bool Verbose { get; set; }

        public override Task ExecuteAsync(IOperationExecutionContext context)
        {
            var provider = this.GetDbConnection(context);

            // A provider without IBackupRestore logs an error and yields a completed task rather
            // than throwing; the provider's name in the message comes from its DisplayName
            // attribute.
            if (!(provider is IBackupRestore backupRestore))
            {
                this.LogError(provider.GetType().GetCustomAttribute<DisplayNameAttribute>().DisplayName + " does not support performing backups.");
                return Task.FromResult<object>(null);
            }

            // BackupPath is resolved through the execution context here, before the job leaves for
            // the agent, so the job only sees the final path.
            var job = new RestoreDatabaseJob
            {
                Provider = provider,
                DatabaseName = this.DatabaseName,
                BackupPath = context.ResolvePath(this.BackupPath),
                Verbose = this.Verbose
            };
            // Subscribed before the job is submitted so that messages the job logs reach this
            // operation's log.
            job.MessageLogged += (s, e) => this.Log(e.Level, e.Message);

            // The executer's task is returned directly, and the context's cancellation token is
            // passed so cancelling the execution can stop the restore.
            return context.Agent.GetService<IRemoteJobExecuter>().ExecuteJobAsync(job, context.CancellationToken);
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            return new ExtendedRichDescription(
                new RichDescription(
                    "Restore ",
                    new Hilite((string)config[nameof(this.DatabaseName)]),
                    " Database"
                ),
                new RichDescription(
                    "from ",
                    new DirectoryHilite((string)config[nameof(this.BackupPath)]),
                    " using ",
                    new Hilite((string)config[nameof(this.DatabaseConnectionName)])
                )
            );
        }
    }

    /// <summary>
    /// Carries the restore request to the agent; its four properties are everything that crosses
    /// over, in the order Serialize writes them.
    /// </summary>
    internal sealed class RestoreDatabaseJob : RemoteJob
    {
        public DatabaseConnection Provider { get; set; }
        public string DatabaseName { get; set; }
        public string BackupPath { get; set; }
        public bool Verbose { get; set; }
        public override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Verbose logging and the log subscription are applied to the connection in
            // ExecuteAsync, after Deserialize has recreated it, so they affect the instance that
            // performs the restore.
            this.Provider.VerboseLogging = this.Verbose;
            // The cast relies on the operation having checked for IBackupRestore before creating
            // the job.
            var backupRestore = (IBackupRestore)this.Provider;
            this.Provider.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            this.LogDebug($"Restoring {this.DatabaseName} database from {this.BackupPath}...");
            await backupRestore.RestoreDatabaseAsync(this.DatabaseName, this.BackupPath, cancellationToken);
            this.LogInformation("Restore complete.");
            return null;
        }
        /// <summary>
        /// Writes the connection with SlimBinaryFormatter, then the name, path and flag;
        /// BinaryWriter.Write(string) throws on null, so DatabaseName and BackupPath must both be
        /// set.
        /// </summary>
        public override void Serialize(Stream stream)
        {
            SlimBinaryFormatter.Serialize(this.Provider, stream);
            var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding);
            writer.Write(this.DatabaseName);
            writer.Write(this.BackupPath);
            writer.Write(this.Verbose);
        }
        /// <summary>
        /// Reads in exactly the order Serialize writes: connection, name, path, flag.
        /// </summary>
        public override void Deserialize(Stream stream)
        {
            this.Provider = (DatabaseConnection)SlimBinaryFormatter.Deserialize(stream);
            var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding);
            this.DatabaseName = reader.ReadString();
            this.BackupPath = reader.ReadString();
            this.Verbose = reader.ReadBoolean();
        }
        /// <summary>
        /// The job returns null, so no response payload is written and DeserializeResponse returns
        /// null.
        /// </summary>
        public override void SerializeResponse(Stream stream, object result)
        {
        }
        public override object DeserializeResponse(Stream stream)
        {
            return null;
        }
    }
}
