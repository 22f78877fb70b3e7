/*
 * Finds files under a directory by include and exclude masks and runs them as database scripts
 * through an agent. The directory is resolved against the execution context and checked through
 * the agent's file operations. Matching file paths are then collected. A missing directory or no
 * matches logs a warning and ends the operation without error. The database connection is resolved
 * only after files are found, so connection and environment checks are skipped when there is
 * nothing to run.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.DatabaseConnections;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.IO;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

[DisplayName("Execute Database Scripts on Disk")]
[Description("Finds files matching a search mask and executes those scripts against a database connection.")]
[Tag("databases")]
[ScriptAlias("Execute-DatabaseScripts")]
[DefaultProperty(nameof(Includes))]
public sealed class ExecuteScriptsOperation : DatabaseOperationBase
{
    [Required]
    [ScriptAlias("Connection")]
    [DisplayName("Database connection")]
    [SuggestableValue(typeof(DatabaseConnectionNameSuggestionProvider))]
    public override string DatabaseConnectionName { get; set; }

    /// <summary>
    /// An unset value is passed to ResolvePath as is.
    /// </summary>
    [ScriptAlias("Directory")]
    [DisplayName("In directory")]
    [FieldEditMode(FieldEditMode.ServerDirectoryPath)]
    [PlaceholderText("$WorkingDirectory")]
    public string SourceDirectory { get; set; }

    /// <summary>
    /// Marked as the default property by DefaultProperty on the class.
    /// </summary>
    [Category("File Masks")]
    [ScriptAlias("Include")]
    [Description("See <a href=\"http://support.example/support/kb/1119\" target=\"_blank\">KB#1119</a> to learn more about masking syntax.")]
    public IEnumerable<string> Includes { get; set; }

    [Category("File Masks")]
    [ScriptAlias("Exclude")]
    [Description("See <a href=\"http://support.example/support/kb/1119\" target=\"_blank\">KB#1119</a> to learn more about masking syntax.")]
    public IEnumerable<string> Excludes { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        var resolvedSourceDirectory = context.ResolvePath(this.SourceDirectory);
        this.LogDebug("Searching for matching files in " + resolvedSourceDirectory + "...");

        var fileOps = context.Agent.GetService<IFileOperationsExecuter>();

        // Existence is checked on the agent's file system, not the server running the operation.
        if (!FileOperationsExecuter.DirectoryExists(fileOps, resolvedSourceDirectory))
        {
            this.LogWarning("Source directory does not exist.");
            return;
        }

        // OfType keeps only SlimFileInfo entries, so only file entries become script paths; each
        // path is the agent-side full name.
        var paths = FileOperationsExecuter.GetFileSystemInfos(fileOps, resolvedSourceDirectory, new MaskingContext(this.Includes, this.Excludes))
            .OfType<SlimFileInfo>().Select(f => f.FullName).ToArray();
        if (paths.Length == 0)
        {
            this.LogWarning("No matching files found.");
            return;
        }

        var executer = context.Agent.GetService<IRemoteJobExecuter>();
        // GetDbConnection is called only here, after the file search has succeeded.
        var job = new ExecuteDatabaseScriptsJob
        {
            DbConnection = this.GetDbConnection(context),
            SqlScripts = paths
        };
        // The job's log messages flow into this operation's log.
        job.MessageLogged += (s, e) => this.Log(e.Level, e.Message);

        await executer.ExecuteJobAsync(job, context.CancellationToken);
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        // The description casts the Includes and Excludes config values to string arrays.
        return new ExtendedRichDescription(
            new RichDescription("Execute ", new MaskHilite((string[])config[nameof(Includes)], (string[])config[nameof(Excludes)]), " against ", new Hilite(config[nameof(DatabaseConnectionName)])),
            new RichDescription("from ", new DirectoryHilite(config[nameof(SourceDirectory)]))
        );
    }
}
