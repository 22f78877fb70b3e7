using Npgsql;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DatabaseConnections;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Windows.ServiceApplication;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensions.Postgres;
using Privobex.Serialization;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// The PostgreSQL connection (stubs/Postgres) on new databases of the test cluster, as the program uses it: change
/// scripts through 012's job on the local agent, statements, backups and restores through 014's operations in a plan.
/// </summary>
public sealed class PostgresDatabaseConnectionTests : IClassFixture<ExtensionsFixture>
{
    [Fact]
    public async Task ChangeScriptsAreRecordedInTheDatabaseAndNotRunAgain()
    {
        var connectionString = NewDatabase();
        ExecuteChangeScriptsJob.ChangeScript2[] scripts =
        [
            new() { Script_Id = 7, Script_Name = "1. Create", Script_Text = "CREATE TABLE menu (name varchar);", Numeric_Release_Number = 1, Script_Guid = Guid.NewGuid() },
            new() { Script_Id = 8, Script_Name = "2. Fill", Script_Text = "INSERT INTO menu VALUES ('Lagavulin');", Numeric_Release_Number = 1, Script_Guid = Guid.NewGuid() }
        ];

        var first = await RunChangeScriptsAsync(connectionString, scripts);
        var second = await RunChangeScriptsAsync(connectionString, scripts);

        Assert.Contains("Change scripts to run: 2", first);
        Assert.Contains("Change scripts to run: 0", second);
        Assert.Equal(1L, Scalar(connectionString, "SELECT count(*) FROM menu"));
        var state = await new PostgresDatabaseConnection { ConnectionString = connectionString }.GetStateAsync(default);
        Assert.Equal([(7, true), (8, true)], state.Scripts.Select(s => (s.Id.ScriptId, s.SuccessfullyExecuted)).OrderBy(s => s.ScriptId));
    }

    /// <summary>A failing script is logged as an error (the job goes on) and recorded as failed, so it is not run again.</summary>
    [Fact]
    public async Task FailingChangeScriptIsLoggedAndRecordedAsFailed()
    {
        var connectionString = NewDatabase();
        ExecuteChangeScriptsJob.ChangeScript2[] scripts = [new() { Script_Id = 3, Script_Name = "Broken", Script_Text = "ALTER TABLE missing ADD x int;", Numeric_Release_Number = 1, Script_Guid = Guid.NewGuid() }];

        var log = await RunChangeScriptsAsync(connectionString, scripts);
        var again = await RunChangeScriptsAsync(connectionString, scripts);

        Assert.Contains(log, m => m.StartsWith("Error: Change script Broken failed:") && m.Contains("\"missing\" does not exist"));
        Assert.Contains("Change scripts to run: 0", again);
        var record = Assert.Single((await new PostgresDatabaseConnection { ConnectionString = connectionString }.GetStateAsync(default)).Scripts);
        Assert.False(record.SuccessfullyExecuted);
    }

    [Fact]
    public async Task PlanExecutesAStatementAndBacksUpAndRestoresTheDatabase()
    {
        var connectionString = NewDatabase();
        var source = new NpgsqlConnectionStringBuilder(connectionString).Database;
        var restored = source + "_restored";
        var backup = Path.Combine(Path.GetTempPath(), "bm-backup-" + Guid.NewGuid().ToString("N"), source + ".dump");
        var server = "local-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var serverId = DB.Servers_CreateOrUpdateServer(server, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        var appId = DB.Applications_CreateApplication("db-" + Guid.NewGuid().ToString("N").Substring(0, 12)).Value;
        DB.DatabaseConnections_CreateOrUpdateConnection("Menu", null, Persistence.SerializeToPersistedObjectXml(new PostgresDatabaseConnection { ConnectionString = connectionString }), serverId, appId, null, YNIndicator.No);

        var (status, log) = await RunPlanAsync(appId,
            $"for server {server}\n{{\n" +
            "    Execute-DatabaseStatement (Connection: Menu, Statement: \"CREATE TABLE menu (name varchar); INSERT INTO menu VALUES ('Talisker');\");\n" +
            $"    Backup-Database (Connection: Menu, Name: {source}, To: {backup});\n" +
            $"    Restore-Database (Connection: Menu, From: {backup}, Name: {restored});\n}}");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains("Restore complete.", log);
        var restoredConnection = new NpgsqlConnectionStringBuilder(connectionString) { Database = restored }.ConnectionString;
        Assert.Equal("Talisker", Scalar(restoredConnection, "SELECT name FROM menu"));
    }

    /// <summary>A new, empty database in the test cluster; its connection string.</summary>
    internal static string NewDatabase()
    {
        var name = "bmdb_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var server = Environment.GetEnvironmentVariable("BUILDMASTER_TEST_POSTGRES");
        using (var connection = new NpgsqlConnection(server))
        {
            connection.Open();
            using var command = new NpgsqlCommand("CREATE DATABASE " + name, connection);
            command.ExecuteNonQuery();
        }
        return new NpgsqlConnectionStringBuilder(server) { Database = name, Pooling = false }.ConnectionString;
    }

    internal static object Scalar(string connectionString, string query)
    {
        using var connection = new NpgsqlConnection(connectionString);
        connection.Open();
        using var command = new NpgsqlCommand(query, connection);
        return command.ExecuteScalar();
    }

    /// <summary>Runs the job on the local agent, as a change script deploy or Execute-ChangeScripts does; its log.</summary>
    private static async Task<List<string>> RunChangeScriptsAsync(string connectionString, ExecuteChangeScriptsJob.ChangeScript2[] scripts)
    {
        var log = new List<string>();
        var job = new ExecuteChangeScriptsJob { Provider = new PostgresDatabaseConnection { ConnectionString = connectionString, VerboseLogging = true }, InitializeDatabase = true, ChangeScripts = scripts };
        job.MessageLogged += (s, e) => log.Add((e.Level == MessageLevel.Error ? "Error: " : "") + e.Message);
        using var agent = BuildMasterAgent.CreateLocalAgent();
        await (await agent.GetServiceAsync<IRemoteJobExecuter>()).ExecuteJobAsync(job, default);
        return log;
    }

    private static async Task<(ExecutionStatus Status, List<string> Log)> RunPlanAsync(int appId, string plan)
    {
        var buildId = DB.Builds_CreateBuild<DeploymentVariableEntry>(appId, null, null, [], null, null, null);
        var executionId = new DB.Context().Executions_CreateBuildExecution<DeploymentVariableEntry>(buildId, "Build", null, null, [], null, null).Value;
        var compiled = Compiler.CompileText(plan);
        Assert.Empty(compiled.Errors);
        ExecutionStatus status;
        using (var log = ScopedExecutionLog.Create(executionId, "Plan"))
        using (var host = new PlanExecutionHost(DB.Executions_GetExecution(executionId), log))
            status = await host.RunAsync(compiled.Script, CancellationToken.None);
        return (status, DB.Executions_GetLogEntries(executionId, null, null, YNIndicator.No).Select(e => PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text)).ToList());
    }
}
