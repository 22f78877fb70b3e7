/*
 * Backs up one database to a file through a configured database connection. ExecuteAsync gets the
 * connection from the base class's GetDbConnection and refuses connections that do not implement
 * IBackupRestore. It then builds a BackupDatabaseJob holding the connection, the database name and
 * the resolved backup path, and hands the job to the agent's IRemoteJobExecuter. The job's log
 * messages are relayed into this operation's log. GetDescription shows the configured values for
 * display.
 */
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.Diagnostics;
using Privobex.Extensibility.Operations;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Web;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.BuildMaster.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

/// <summary>
/// Uses a database connection to back up a database.
/// </summary>
[Tag("databases")]
[ScriptNamespace("DB")]
[ScriptAlias("Backup-Database")]
[DisplayName("Backup Database")]
[Description("Uses a Database Connection to back up a database to a file on disk.")]
public sealed class BackupDatabaseOperation : DatabaseOperationBase
{
    /// <summary>
    /// Overridden so the base class's connection-name property gets the "Connection" alias and the
    /// connection-name suggestion provider.
    /// </summary>
    [Required]
    [ScriptAlias("Connection")]
    [DisplayName("Database connection")]
    [SuggestableValue(typeof(DatabaseConnectionNameSuggestionProvider))]
    public override string DatabaseConnectionName { get; set; }

    [Required]
    [ScriptAlias("Name")]
    [DisplayName("From database name")]
    public string DatabaseName { get; set; }

    [Required]
    [ScriptAlias("To")]
    [DisplayName("To backup file")]
    [FieldEditMode(FieldEditMode.FilePathBrowser)]
    public string BackupPath { get; set; }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        // The first line names the database. The second names the target path and the connection
        // used.
        return new ExtendedRichDescription(
            new RichDescription(
                "Backup ",
                new Hilite(config[nameof(DatabaseName)]),
                " Database"
            ),
            new RichDescription(
                "to ",
                new DirectoryHilite(config[nameof(BackupPath)]),
                " using ",
                new Hilite(config[nameof(DatabaseConnectionName)])
            )
        );
    }

    public override Task ExecuteAsync(IOperationExecutionContext context)
    {
        var con = GetDbConnection(context);
        // The check happens before any job is built, so a connection type without backup support
        // never reaches the agent.
        if (!(con is IBackupRestore))
        {
            this.LogError(con.GetType().GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>().DisplayName + " does not support performing backups.");
            // Returns an already-finished task after logging instead of throwing.
            return Task.FromResult<object>(null);
        }

        var job = new BackupDatabaseJob
        {
            DbConnection = con,
            DatabaseName = this.DatabaseName,
            BackupPath = context.ResolvePath(this.BackupPath)
        };
        // Subscribed before the job is sent, so every message the job logs is relayed with its
        // original level.
        job.MessageLogged += (s, e) => this.Log(e.Level, e.Message);

        // Returns the executer's task directly, passing the context's cancellation token through.
        return context.Agent.GetService<IRemoteJobExecuter>().ExecuteJobAsync(job, context.CancellationToken);
    }
}
