/*
 * Runs the application's change scripts against a database connection through an agent. The
 * connection is resolved and must implement IChangeScriptExecuter. The current release is then
 * looked up, and every script from that release or an earlier one is selected, optionally filtered
 * by group. The scripts are copied into ExecuteChangeScriptsJob entries and handed to the agent's
 * remote job executer. This code does not check whether a script has already run; the job gets
 * every eligible script.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DatabaseConnections;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

[DisplayName("Execute Database Change Scripts")]
[Description("Executes change scripts associated with the current release and any change scripts from prior releases that have not been run against the database to date.")]
[Tag("databases")]
[Tag("change-scripts")]
[ScriptAlias("Execute-ChangeScripts")]
[Note("When initialize database is true, the database will be initialized (i.e. a metadata table will be created too track change scripts) if it is required.")]
public sealed class ExecuteChangeScriptsOperation : DatabaseOperationBase
{
    [Required]
    [ScriptAlias("Connection")]
    [DisplayName("Database connection")]
    [SuggestableValue(typeof(DatabaseConnectionNameSuggestionProvider))]
    public override string DatabaseConnectionName { get; set; }

    [ScriptAlias("InitializeDatabase")]
    [DisplayName("Initialize database")]
    public bool InitializeDatabase { get; set; }

    /// <summary>
    /// A null or empty value selects scripts from all groups; otherwise only exact, case-sensitive
    /// matches on the group name are kept.
    /// </summary>
    [ScriptAlias("Group")]
    [DisplayName("Group")]
    [SuggestableValue(typeof(ChangeScriptGroupSuggestionProvider))]
    public string GroupName { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // Release and application ids come only from the BuildMaster context, so other contexts
        // are refused outright.
        if (context is not IBuildMasterContext bmContext)
            throw new System.NotSupportedException("An instance of IBuildMasterContext is required for this operation");

        var dbConnection = this.GetDbConnection(context);
        // An unsupported connection type is logged as an error and the operation returns without
        // throwing.
        if (dbConnection is not IChangeScriptExecuter)
        {
            this.LogError(dbConnection.GetType().GetCustomAttribute<DisplayNameAttribute>().DisplayName + " does not support executing change scripts.");
            return;
        }

        // A missing release is also reported by logging and returning, not by an exception.
        var release = DB.Releases_GetReleaseSlimById(bmContext.ReleaseId);
        if (release == null)
        {
            this.LogError("Unable to look up current release.");
            return;
        }

        // With release sequence 3 and scripts numbered 1, 3 and 4, only those numbered 1 and 3 are
        // kept. They are ordered by release number and then by script name, which sets the order
        // the job receives them in.
        var scripts = (from c in DB.DatabaseChangeScripts_GetChangeScripts(bmContext.ApplicationId, null, null, null)
                       where c.Numeric_Release_Number <= release.Release_Sequence
                       where string.IsNullOrEmpty(this.GroupName) || this.GroupName == c.Group_Name
                       orderby c.Numeric_Release_Number, c.Script_Name
                       select c
                      ).ToArray(); var changeScripts = scripts.Select(
            c => new ExecuteChangeScriptsJob.ChangeScript2
            {
                Script_Id = c.Script_Id,
                Script_Name = c.Script_Name,
                Numeric_Release_Number = c.Numeric_Release_Number,
                Script_Text = c.Script_Text,
                Script_Guid = c.Script_Guid
            }).ToArray();

        // Nothing is sent to the agent when the filter leaves no scripts.
        if (changeScripts.Length == 0)
        {
            this.LogInformation("No change scripts to execute.");
            return;
        }

        // InitializeDatabase is passed to the job unchanged; the job decides what initializing
        // means.
        var job = new ExecuteChangeScriptsJob
        {
            Provider = dbConnection,
            InitializeDatabase = this.InitializeDatabase,
            ChangeScripts = changeScripts
        };
        // The job's messages are written into this operation's log.
        job.MessageLogged += (s, e) => this.Log(e.Level, e.Message);

        // The job is executed through the agent's remote job executer and stops on the operation's
        // cancellation token.
        await context.Agent.GetService<IRemoteJobExecuter>().ExecuteJobAsync(job, context.CancellationToken);
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        return new ExtendedRichDescription(
            new RichDescription("Execute Change Scripts against ", new Hilite(config[nameof(DatabaseConnectionName)]))
        );
    }
}
