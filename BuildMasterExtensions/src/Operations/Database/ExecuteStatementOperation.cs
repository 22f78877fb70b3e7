/*
 * Runs a single SQL statement against a named database connection as a remote job. The agent's
 * remote job executer is fetched first. The connection is then resolved through the base class,
 * and the statement is logged in full or only announced, depending on LogStatement. An
 * ExecuteStatementJob carrying the connection and statement is executed on the agent. A success
 * message is logged once that call returns. The connection object is disposed when the method
 * ends.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Database;

[ScriptAlias("Execute-DatabaseStatement")]
[DisplayName("Execute Database Statement")]
[Description("Executes a statement against a database.")]
[Tag("databases")]
[Example(@"
Execute-DatabaseStatement (
    Statement: >>
    print 'Executing BuildMaster statement...'

    select * from sys.databases
    where owner_sid > 1
    order by name

    print 'Execution complete.'
>>,
    Connection: SqlServerTesting
);
")]
public sealed class ExecuteStatementOperation : DatabaseOperationBase
{
    [Required]
    [ScriptAlias("Connection")]
    [DisplayName("Database connection")]
    [SuggestableValue(typeof(DatabaseConnectionNameSuggestionProvider))]
    public override string DatabaseConnectionName { get; set; }

    [Required]
    [ScriptAlias("Statement")]
    [DisplayName("SQL Statement")]
    [FieldEditMode(FieldEditMode.Multiline)]
    public string Statement { get; set; }

    /// <summary>
    /// Defaults to true; setting it to false keeps the statement text out of the log while still
    /// logging that a statement runs.
    /// </summary>
    [DefaultValue(true)]
    [ScriptAlias("LogStatement")]
    [DisplayName("Log statement to execute")]
    public bool LogStatement { get; set; } = true;

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        var remoteExec = context.Agent.GetService<Privobex.Agents.IRemoteJobExecuter>();

        this.LogDebug("Resolving database connection \"" + this.DatabaseConnectionName + "\"...");

        // The using declaration disposes the connection when the method exits, whether the job
        // succeeds or throws.
        using var dbconnection = this.GetDbConnection(context);

        // Logs the concrete connection type, which shows what the stored configuration was turned
        // into.
        this.LogDebug("Connection resolved as " + dbconnection.GetType().FullName + ".");

        if (this.LogStatement)
            this.LogInformation("Executing database statement: " + this.Statement);
        else
            this.LogInformation("Executing database statement...");

        var job = new Privobex.BuildMaster.DatabaseConnections.ExecuteStatementJob { DbConnection = dbconnection, Statement = this.Statement };
        await remoteExec.ExecuteJobAsync(job, context.CancellationToken);

        // Reached only if ExecuteJobAsync completes without throwing.
        this.LogInformation("Statement executed successfully.");
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        // Only the start of the statement is meant for display, hence the "starting with" wording.
        return new ExtendedRichDescription(
            new RichDescription("Execute Database Statement Against ", config[nameof(DatabaseConnectionName)]),
            new RichDescription("starting with ", new Hilite(config[nameof(Statement)]))
        );
    }
}
