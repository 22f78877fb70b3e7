/*
 * Runs the shared stored-procedure call model against PostgreSQL through Npgsql. Each connection
 * is opened and, when user context is on, tagged with the current user name before any work runs
 * on it. Each call then becomes one of two things: a single prepared CALL or SELECT on a routine
 * of the same name, or, for names listed in StoredProcOverrides, a prepared batch of plain SQL
 * statements whose result sets come back in array order. Parameters are set up in two passes that
 * rely on the same index order: AddParameters fixes positional Npgsql types before Prepare, and
 * CopyValues fills converted values afterwards. Table-valued inputs are sent as one jsonb array
 * built by BuildJson.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.Data;
using Privobex.IO;
using Microsoft.Data.SqlClient.Server;
using NpgsqlTypes;
using Npgsql;

namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext : DatabaseContext
{
    // Support overrides for sprocs that are in SQL instead of Postgres' PLPGSQL scripting language.
    // This is only used for some sprocs that return multiple result-sets.
    internal static readonly FrozenDictionary<string, string[]> StoredProcOverrides = new Dictionary<string, string[]>()
    {
        { "BuildSchedules_GetBuildSchedule", BuildSchedules_GetBuildSchedule },
        { "Builds_GetBuildOverview", Builds_GetBuildOverview },
        { "ChangeControls_GetChangeControl", ChangeControls_GetChangeControl },
        { "ConfigurationFiles_GetConfigurationFile", ConfigurationFiles_GetConfigurationFile },
        { "ConfigurationFiles_GetConfigurationFiles", ConfigurationFiles_GetConfigurationFiles },
        { "Environments_GetEnvironment", Environments_GetEnvironment },
        { "Environments_GetEnvironmentsAndServers", Environments_GetEnvironmentsAndServers },
        { "EventListeners_GetEventListener", EventListeners_GetEventListener },
        { "EventListeners_GetEventListeners", EventListeners_GetEventListeners },
        { "Events_GetEventOccurrence", Events_GetEventOccurrence },
        { "Infrastructure_GetInfrastructure", Infrastructure_GetInfrastructure },
        { "Plans_GetActionGroup", Plans_GetActionGroup },
        { "Plans_GetDeploymentPlan", Plans_GetDeploymentPlan },
        { "Plans_GetDeploymentPlanActionGroup", Plans_GetDeploymentPlanActionGroup },
        { "Plans_GetDeploymentPlans", Plans_GetDeploymentPlans },
        { "Plans_GetPlanActionGroup", Plans_GetPlanActionGroup },
        { "Releases_GetRelease", Releases_GetRelease },
        { "RemoteRepositories_GetRemoteRepository", RemoteRepositories_GetRemoteRepository },
        { "RepositoryMonitors_GetRepositoryMonitor", RepositoryMonitors_GetRepositoryMonitor },
        { "ResourceMonitors_GetResourceMonitor", ResourceMonitors_GetResourceMonitor },
        { "ResourceMonitors_GetResourceMonitors", ResourceMonitors_GetResourceMonitors },
        { "Scripts_GetScript", Scripts_GetScript },
        { "Servers_GetServer", Servers_GetServer },
        { "Servers_SearchServers", Servers_SearchServers },
        { "Workflows_GetGlobalWorkflows", Workflows_GetGlobalWorkflows },
        { "Workflows_GetWorkflow", Workflows_GetWorkflow }
    }.ToFrozenDictionary();
    private static readonly ConcurrentDictionary<string, string[]> ParsedStoredProcOverrides = new();

    public PostgresDatabaseContext() : base() { }
    public PostgresDatabaseContext(bool keepConnection) : base(keepConnection) { }

    /// <summary>
    /// Opens a new connection synchronously. When EnableUserContext is set and UserName is
    /// non-empty, it runs Session_SetUserName on that connection, so the session carries the
    /// caller's name for every later statement. A null or empty name skips the call and returns the
    /// plain open connection.
    /// </summary>
    protected override DbConnection CreateConnection()
    {

        var conn = new NpgsqlConnection(this.GetConnectionString());
        try
        {
            conn.Open();

            if (this.EnableUserContext)
            {
                var userName = this.UserName;
                if (!string.IsNullOrEmpty(userName))
                {
                    // The positional $1 with an explicit varchar type lets the command be prepared
                    // before its value is assigned.
                    using var cmd = new NpgsqlCommand("CALL \"Session_SetUserName\"($1)", conn);
                    cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Varchar });
                    cmd.Prepare();

                    cmd.Parameters[0].Value = userName;
                    cmd.ExecuteNonQuery();
                }
            }

            return conn;
        }
        catch
        {
            // Any failure while opening or setting the name disposes the connection before
            // rethrowing, so the caller never receives a half-initialized connection.
            conn?.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Asynchronous twin of CreateConnection, with the same steps in the same order and the same
    /// cleanup on failure; a change to one should be mirrored in the other.
    /// </summary>
    protected override async Task<DbConnection> CreateConnectionAsync()
    {

        var connection = new NpgsqlConnection(this.GetConnectionString());
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);

            if (this.EnableUserContext)
            {
                var userName = this.UserName;
                if (!string.IsNullOrEmpty(userName))
                {
                    using var cmd = new NpgsqlCommand("CALL \"Session_SetUserName\"($1)", connection);
                    cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Varchar });
                    await cmd.PrepareAsync().ConfigureAwait(false);

                    cmd.Parameters[0].Value = userName;
                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
            }

            return connection;
        }
        catch
        {
            if (connection != null)
                await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
    /// <summary>
    /// Builds the command for one stored-procedure call on an already open connection. A name
    /// without an override becomes a single NpgsqlCommand that calls the routine with $1..$n. An
    /// overridden name becomes an NpgsqlBatch with one command per script, and each command carries
    /// its own copy of every parameter.
    /// </summary>
    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        if (!StoredProcOverrides.TryGetValue(storedProcName, out string[] scripts))
        {
            var command = new NpgsqlCommand()
            {
                Connection = (NpgsqlConnection)connection
            };

            var hasOutParams = AddParameters(parameters, command.Parameters);
            // For three parameters this yields "$1,$2,$3"; with none it is empty, giving a call
            // such as "Name"().
            var paramList = string.Join(",", Enumerable.Range(1, command.Parameters.Count).Select(i => $"${i}")); // net48: no Join(char, ...)

            // Only a non-query with no output parameters uses CALL. Anything that returns rows or
            // output values runs as SELECT * FROM the function, so its results arrive as a result
            // set; PostgresCommand takes output values from the first row of that set.
            if (returnType == DatabaseCommandReturnType.NonQuery && !hasOutParams)
            {
                command.CommandText = $"CALL \"{storedProcName}\"({paramList})";
            }
            else
            {
                command.CommandText = $"SELECT * FROM \"{storedProcName}\"({paramList})";
            }

            // Prepare needs only the types AddParameters declared. CopyValues assigns the values
            // afterwards, writing to the same positions.
            command.Prepare();
            CopyValues(parameters, command.Parameters);

            return new PostgresCommand(command, storedProcName, hasOutParams);
        }
        else
        {
            // On a cache miss the scripts are parsed against this call's parameter list. Two
            // concurrent misses may both parse, and TryAdd keeps whichever result was stored
            // first.
            if (!ParsedStoredProcOverrides.TryGetValue(storedProcName, out string[] parsedScripts))
            {
                // Convert in-line parameter strings from MSSQL-based "@ParamName" to a Postgres placeholder ($1, $2, ...)
                parsedScripts = new string[scripts.Length];
                for (int i = 0; i < parsedScripts.Length; i++)
                {
                    parsedScripts[i] = ParseBuiltInScript(scripts[i], parameters);
                }

                ParsedStoredProcOverrides.TryAdd(storedProcName, parsedScripts);
            }

            // The batch starts with no transaction; the wrapper's Transaction setter can assign
            // one later.
            var batch = new NpgsqlBatch((NpgsqlConnection)connection, null);
            foreach (var script in parsedScripts)
            {
                var batchCmd = new NpgsqlBatchCommand(script);
                // Every script gets the full parameter list in the same order, so a given $n means
                // the same parameter in every script, whichever parameters that script actually
                // uses.
                AddParameters(parameters, batchCmd.Parameters);
                batch.BatchCommands.Add(batchCmd);
            }

            batch.Prepare();

            // Values are copied into each batch command's own collection after the whole batch has
            // been prepared from the declared types.
            foreach (var cmd in batch.BatchCommands)
                CopyValues(parameters, (NpgsqlParameterCollection)cmd.Parameters); // net48: Npgsql types it as DbParameterCollection

            // No output flag is passed, so an overridden call returns result sets and no output
            // values.
            return new PostgresBatchCommand(batch, storedProcName);
        }
    }

    private static string ParseBuiltInScript(string commandText, ReadOnlySpan<GenericDbParameter> parameters)
    {
        var names = new string[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            names[i] = parameters[i].Name;
        }

        return ScriptParameterRegex().Replace(commandText, m =>
        {
            var index = Array.IndexOf(names, m.Groups[1].Value);
            if (index < 0)
                throw new ArgumentException("Parameter " + m.Groups[1].Value + " not defined.");

            return $"${index + 1}";
        });
    }

    /// <summary>
    /// Group 1 captures the @ and the name but not the surrounding double quotes, so the whole
    /// match, quotes included, is replaced by the placeholder.
    /// </summary>
    private static readonly Regex scriptParameterRegex = new(@"""(?<1>@[A-Za-z0-9_]+)""", RegexOptions.Compiled); // net48: no GeneratedRegex
    private static Regex ScriptParameterRegex() => scriptParameterRegex;

    /// <summary>
    /// Lets a prepared batch be used through IGenericDbCommand. Each script produces its own result
    /// set, and the caller reads them in order through one Reader.
    /// </summary>
    private sealed class PostgresBatchCommand(NpgsqlBatch batch, string sprocName) : IGenericDbCommand
    {
        public string Name => sprocName;
        public DbConnection Connection { get => batch.Connection; set => batch.Connection = (NpgsqlConnection)value; }
        public DbTransaction Transaction { get => batch.Transaction; set => batch.Transaction = (NpgsqlTransaction)value; }
        public void Cancel() => batch.Cancel();
        /// <summary>
        /// Output values are not read from a batch, so every argument keeps whatever value it had
        /// before the call.
        /// </summary>
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args) { }
        public void Dispose() => batch.Dispose();
        public ValueTask DisposeAsync() => batch.DisposeAsync();
        public IGenericDbReader ExecuteReader()
        {
            var reader = batch.ExecuteReader(CommandBehavior.Default);
            // If wrapping the reader throws, the reader is closed before rethrowing, so the
            // connection is not left holding an open reader.
            try
            {
                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }
        /// <summary>
        /// Same as ExecuteReader, but awaits execution and honours the cancellation token.
        /// </summary>
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
        {
            var reader = await batch.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }
    }
    /// <summary>
    /// Wraps a single prepared routine call. When hasOutParams is true, output values are taken
    /// from the first row of the result and held in returnValues. CopyOutputValues only sees them
    /// if it is called after ExecuteReader or ExecuteReaderAsync.
    /// </summary>
    private sealed class PostgresCommand(NpgsqlCommand command, string sprocName, bool hasOutParams) : IGenericDbCommand
    {
        /// <summary>
        /// Column values of the first result row, with null for SQL NULL. It stays null when there
        /// are no output parameters or the result has no rows.
        /// </summary>
        private List<object> returnValues;

        public string Name => sprocName;
        public DbConnection Connection { get => command.Connection; set => command.Connection = (NpgsqlConnection)value; }
        public DbTransaction Transaction { get => command.Transaction; set => command.Transaction = (NpgsqlTransaction)value; }

        /// <summary>
        /// Hands first-row columns, in order, to Output and InputOutput arguments and skips Input
        /// ones. For arguments (Input, Output, InputOutput) and a row (5, true), the second
        /// argument gets 5 and the third gets the YNIndicator made from true. Arguments beyond the
        /// row's column count keep their values, and so do all of them when no row was read.
        /// </summary>
        public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args)
        {
            int i = 0;
            foreach (var a in args)
            {
                if (a.Direction == ParameterDirection.Output || a.Direction == ParameterDirection.InputOutput)
                {
                    if (this.returnValues != null && i < this.returnValues.Count)
                    {
                        var returnValue = this.returnValues[i++];
                        // Boolean columns are turned back into YNIndicator, matching the
                        // "_Indicator"-to-boolean mapping used when the parameters were declared.
                        a.Value = returnValue is bool b ? (YNIndicator)b : returnValue;
                    }
                }
            }
        }
        public void Dispose() => command.Dispose();
        public ValueTask DisposeAsync() { command.Dispose(); return default; } // net48: DbCommand has no DisposeAsync
        public IGenericDbReader ExecuteReader()
        {
            var reader = command.ExecuteReader(CommandBehavior.Default);
            try
            {
                // The first row is consumed here, so the Reader returned below starts after it; a
                // caller with output parameters sees only the remaining rows.
                if (hasOutParams && reader.Read())
                {
                    this.returnValues = [];
                    for (int i = 0; i < reader.FieldCount; i++)
                        this.returnValues.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
                }

                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }
        /// <summary>
        /// Asynchronous form of ExecuteReader with the same first-row handling; the read and each
        /// null check honour the cancellation token.
        /// </summary>
        public async Task<IGenericDbReader> ExecuteReaderAsync(CancellationToken cancellationToken = default)
        {
            var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (hasOutParams && await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    this.returnValues = [];
                    for (int i = 0; i < reader.FieldCount; i++)
                        this.returnValues.Add(await reader.IsDBNullAsync(i, cancellationToken).ConfigureAwait(false) ? null : reader.GetValue(i));
                }

                return new Reader(reader);
            }
            catch
            {
                reader.Close();
                throw;
            }
        }

        /// <summary>
        /// Cancel is an explicit no-op here, unlike the batch wrapper, so a running single command
        /// is not cancelled through this interface.
        /// </summary>
        void IGenericDbCommand.Cancel() { }
    }

    /// <summary>
    /// Reads a boolean column and casts it to YNIndicator, so callers get the same indicator type
    /// that CopyValues accepts.
    /// </summary>
    private sealed class Reader(NpgsqlDataReader reader) : GenericDbReader<NpgsqlDataReader>(reader)
    {
        public override YNIndicator GetYNIndicator(int ordinal) => (YNIndicator)this.Reader.GetBoolean(ordinal);
    }

    private static string[] Builds_GetBuildOverview
    {
        get
        {
            return new string[]
            {
"SELECT * FROM \"Builds_Extended\" WHERE \"Build_Id\" = \"@Build_Id\";",
"SELECT * FROM \"BuildVariables\" WHERE \"Build_Id\" = \"@Build_Id\";",
"SELECT * FROM \"BuildArtifacts_Extended\" WHERE \"Build_Id\" = \"@Build_Id\" ORDER BY \"Created_Date\" DESC;",
"SELECT * FROM \"Containers_Extended\" WHERE \"Build_Id\" = \"@Build_Id\";",
"SELECT * FROM \"Packages_Extended\" WHERE \"Build_Id\" = \"@Build_Id\" ORDER BY \"PackageSource_Name\", \"Package_Name\", \"Version_Text\";",
"SELECT * FROM \"PipelineStageTargetExecutions_Extended\"  WHERE \"Build_Id\" = \"@Build_Id\" ORDER BY \"ExecutionStart_Date\" DESC;",
"SELECT * FROM \"PipelineStageDeploymentExecutions_Extended\" WHERE \"Build_Id\" = \"@Build_Id\";",
"SELECT * FROM \"BuildExecutions_Extended\" WHERE \"Build_Id\" = \"@Build_Id\";",
"SELECT * FROM \"BuildPromotions_Extended\"  WHERE \"Build_Id\" = \"@Build_Id\" ORDER BY \"Promoted_Date\";",
"SELECT * FROM \"BuildApprovalsReceived_Extended\" WHERE \"Build_Id\" = \"@Build_Id\";",
"""
SELECT BPS.* FROM "BuildPromotionsScheduled_Extended" BPS
      INNER JOIN "Builds" B
              ON B."Build_Id" = BPS."Build_Id"
      LEFT JOIN "BuildPromotions" BP
             ON BP."Build_Id" = BPS."Build_Id"
            AND BP."PipelineStage_Name" = BPS."PipelineStage_Name"
WHERE B."Build_Id" = "@Build_Id"
  AND BP."Promotion_Id" IS NULL
  AND B."BuildStatus_Name" = 'Active'
ORDER BY BPS."PromoteOn_Date" DESC;
""",
"SELECT * FROM \"Environments_Extended\"  ORDER BY \"Display_Sequence\";"
            };
        }
    }

    private static string[] ConfigurationFiles_GetConfigurationFile
    {
        get
        {
            return new string[]
            {
"""
SELECT *
  FROM "ConfigurationFiles_Extended"
 WHERE "ConfigurationFile_Id" = "@ConfigurationFile_Id";
""",
"""
SELECT CFI.*
  FROM "ConfigurationFileInstances_Extended" CFI
       LEFT JOIN "Environments" E
              ON E."Environment_Id" = CFI."Environment_Id"
 WHERE CFI."ConfigurationFile_Id" = "@ConfigurationFile_Id"
   AND (CFI."Active_Indicator" = 'Y' OR "@IncludeInactiveInstances_Indicator" = 'Y')
 ORDER BY CFI."Template_Indicator", E."Display_Sequence", CFI."Instance_Name";
""",
"""
SELECT *
  FROM "ConfigurationFileVersions_Combined"
 WHERE "ConfigurationFile_Id" = "@ConfigurationFile_Id";
""",
"""
SELECT *
  FROM "ConfigurationFileVersions_ModifiedInstances" CFVMI
 WHERE "ConfigurationFile_Id" = "@ConfigurationFile_Id";
"""
            };
        }
    }

    private static string[] ConfigurationFiles_GetConfigurationFiles
    {
        get
        {
            return new string[]
            {
"""
SELECT *
 FROM "ConfigurationFiles_Extended"
WHERE "Application_Id" = COALESCE("@Application_Id", "Application_Id")
  AND ("Active_Indicator" = TRUE OR COALESCE("@IncludeInactive_Indicator", FALSE) = TRUE)
ORDER BY "Active_Indicator" DESC, "FilePath_Text";
""",
"""
SELECT *
 FROM "ConfigurationFileInstances_Extended"
WHERE "@IncludeInstances_Indicator" = TRUE
  AND ("Active_Indicator" = TRUE OR COALESCE("@IncludeInactive_Indicator", FALSE) = TRUE)
  AND "Application_Id" = COALESCE("@Application_Id", "Application_Id");
""",
"""
SELECT CFV.*
 FROM "ConfigurationFileVersions_Combined" CFV
      INNER JOIN "ConfigurationFiles" CF
              ON CF."ConfigurationFile_Id" = CFV."ConfigurationFile_Id"
WHERE "@IncludeVersions_Indicator" = TRUE
  AND (CF."Active_Indicator" = TRUE OR COALESCE("@IncludeInactive_Indicator", FALSE) = TRUE)
  AND CF."Application_Id" = COALESCE("@Application_Id", CF."Application_Id");
""",
"""
SELECT CFVMI.*
 FROM "ConfigurationFileVersions_ModifiedInstances" CFVMI
      INNER JOIN "ConfigurationFiles" CF
              ON CF."ConfigurationFile_Id" = CFVMI."ConfigurationFile_Id"
WHERE "@IncludeVersions_Indicator" = TRUE
  AND (CF."Active_Indicator" = TRUE OR COALESCE("@IncludeInactive_Indicator", FALSE) = TRUE)
  AND CF."Application_Id" = COALESCE("@Application_Id", CF."Application_Id");
"""
            };
        }
    }

    /// <summary>
    /// Returns the environment row, then the servers assigned to it through EnvironmentServers.
    /// </summary>
    private static string[] Environments_GetEnvironment
    {
        get
        {
            return new string[]
            {
"""
SELECT *
  FROM "Environments_Extended"
 WHERE "Environment_Id" = "@Environment_Id";
""",
"""
WITH environment_servers AS
(
    SELECT "Server_Id"
      FROM "EnvironmentServers"
     WHERE "Environment_Id" = "@Environment_Id"
)
SELECT *
  FROM "Servers"
 WHERE "Server_Id" IN (SELECT "Server_Id" FROM environment_servers);
"""
            };
        }
    }

    private static string[] Environments_GetEnvironmentsAndServers
    {
        get
        {
            return new string[]
            {
"""
SELECT *
  FROM "Environments_Extended" 
 ORDER BY "Display_Sequence";
""",
"""
SELECT *
  FROM "EnvironmentServers_Extended" 
 WHERE "Environment_Id" IS NULL OR
       ("Server_Active_Indicator" = TRUE OR "@IncludeInactive_Servers_Indicator" = TRUE)
 ORDER BY "Server_Name";
""",
"""
SELECT *
  FROM "Servers"
 WHERE "@IncludeInactive_Servers_Indicator" = TRUE OR "Active_Indicator" = TRUE
 ORDER BY CASE WHEN "Server_Id" = 1 THEN 1 ELSE 2 END,
          "Server_Name";
"""
            };
        }
    }

    private static string[] EventListeners_GetEventListener
    {
        get
        {
            return new string[]
            {
"SELECT * FROM \"EventListeners\" WHERE \"EventListener_Id\" = \"@EventListener_Id\";",
"SELECT * FROM \"EventListenerApplications\" WHERE \"EventListener_Id\" = \"@EventListener_Id\";",
"SELECT * FROM \"EventListenerApplicationGroups\" WHERE \"EventListener_Id\" = \"@EventListener_Id\";",
"SELECT * FROM \"EventListenerStages\" WHERE \"EventListener_Id\" = \"@EventListener_Id\";",
"SELECT * FROM \"EventListenerEvents\" WHERE \"EventListener_Id\" = \"@EventListener_Id\";"
            };
        }
    }

    private static string[] EventListeners_GetEventListeners
    {
        get
        {
            return new string[]
            {
"""
WITH ids AS (
    SELECT "EventListener_Id"
      FROM "EventListeners" 
     WHERE "Owner_User_Name" = COALESCE("@Owner_User_Name", "Owner_User_Name") 
        OR ("@Owner_User_Name" IS NULL AND "Owner_User_Name" IS NULL)
)
SELECT * FROM "EventListeners" WHERE "EventListener_Id" IN (SELECT "EventListener_Id" FROM ids);
""",
"""
WITH ids AS (
    SELECT "EventListener_Id"
      FROM "EventListeners" 
     WHERE "Owner_User_Name" = COALESCE("@Owner_User_Name", "Owner_User_Name") 
        OR ("@Owner_User_Name" IS NULL AND "Owner_User_Name" IS NULL)
)
SELECT * FROM "EventListenerApplications" WHERE "EventListener_Id" IN (SELECT "EventListener_Id" FROM ids);
""",
"""
WITH ids AS (
    SELECT "EventListener_Id"
      FROM "EventListeners" 
     WHERE "Owner_User_Name" = COALESCE("@Owner_User_Name", "Owner_User_Name") 
        OR ("@Owner_User_Name" IS NULL AND "Owner_User_Name" IS NULL)
)
SELECT * FROM "EventListenerApplicationGroups" WHERE "EventListener_Id" IN (SELECT "EventListener_Id" FROM ids);
""",
"""
WITH ids AS (
    SELECT "EventListener_Id"
      FROM "EventListeners" 
     WHERE "Owner_User_Name" = COALESCE("@Owner_User_Name", "Owner_User_Name") 
        OR ("@Owner_User_Name" IS NULL AND "Owner_User_Name" IS NULL)
)
SELECT * FROM "EventListenerStages" WHERE "EventListener_Id" IN (SELECT "EventListener_Id" FROM ids);
""",
"""
WITH ids AS (
    SELECT "EventListener_Id"
      FROM "EventListeners" 
     WHERE "Owner_User_Name" = COALESCE("@Owner_User_Name", "Owner_User_Name") 
        OR ("@Owner_User_Name" IS NULL AND "Owner_User_Name" IS NULL)
)
SELECT * FROM "EventListenerEvents" WHERE "EventListener_Id" IN (SELECT "EventListener_Id" FROM ids);
"""
            };
        }
    }

    private static string[] Events_GetEventOccurrence
    {
        get
        {
            return new string[]
            {
"""
SELECT *
  FROM "EventOccurences_Extended"
 WHERE "EventOccurence_Id" = "@EventOccurence_Id";
""",
"""
SELECT *
  FROM "EventOccurenceDetails"
 WHERE "EventOccurence_Id" = "@EventOccurence_Id";
"""
            };
        }
    }

    /// <summary>
    /// Returns servers, environments, server roles and both link tables unfiltered. It then returns
    /// the variables scoped to exactly one of a server, an environment or a server role, with every
    /// other scope column null. A variable set on both a server and an environment, or on an
    /// application, is left out.
    /// </summary>
    private static string[] Infrastructure_GetInfrastructure
    {
        get
        {
            return new string[]
            {
"SELECT * FROM \"Servers\";",
"SELECT * FROM \"Environments_Extended\";",
"SELECT * FROM \"ServerRoles_Extended\";",
"SELECT * FROM \"EnvironmentServers_Extended\";",
"SELECT * FROM \"ServerRoleServers\";",
"""
SELECT *
  FROM "Variables"
 WHERE ("Server_Id" IS NOT NULL AND COALESCE("Environment_Id", "ServerRole_Id", "ApplicationGroup_Id", "Application_Id") IS NULL)
    OR ("Environment_Id" IS NOT NULL AND COALESCE("Server_Id", "ServerRole_Id", "ApplicationGroup_Id", "Application_Id") IS NULL)
    OR ("ServerRole_Id" IS NOT NULL AND COALESCE("Environment_Id", "Server_Id", "ApplicationGroup_Id", "Application_Id") IS NULL);
"""
            };
        }
    }

    /// <summary>
    /// The release is found by application and release number rather than by id, so the CTE that
    /// resolves the id is repeated in each script. The scripts return the extended release row and
    /// then its configuration files.
    /// </summary>
    private static string[] Releases_GetRelease
    {
        get
        {
            return new string[]
            {
"""
WITH release AS (
    SELECT "Release_Id"
      FROM "Releases"
     WHERE "Application_Id" = "@Application_Id"
       AND "Release_Number" = "@Release_Number"
)
SELECT * 
  FROM "Releases_Extended"
 WHERE "Release_Id" IN (SELECT "Release_Id" FROM release);
""",
"""
WITH release AS (
    SELECT "Release_Id"
      FROM "Releases"
     WHERE "Application_Id" = "@Application_Id"
       AND "Release_Number" = "@Release_Number"
)
SELECT *
  FROM "ReleaseConfigurationFiles"
 WHERE "Release_Id" IN (SELECT "Release_Id" FROM release);
"""
            };
        }
    }

    private static string[] RemoteRepositories_GetRemoteRepository
    {
        get
        {
            return new string[]
            {
"SELECT * FROM \"RemoteRepositories\" WHERE \"SecureResource_Id\" = \"@SecureResource_Id\";",
"SELECT * FROM \"RemoteRepositoryBranches\"  WHERE \"SecureResource_Id\" = \"@SecureResource_Id\";"
            };
        }
    }

    private static string[] ResourceMonitors_GetResourceMonitor
    {
        get
        {
            return new string[]
            {
"SELECT * FROM \"ResourceMonitors_Extended\" WHERE \"ResourceMonitor_Id\" = \"@ResourceMonitor_Id\";",
"SELECT * FROM \"ResourceMonitorStates\" WHERE \"ResourceMonitor_Id\" = \"@ResourceMonitor_Id\";"
            };
        }
    }

    /// <summary>
    /// Each filter is skipped when its parameter is null, so two nulls return every monitor. The
    /// states set applies the same filter through the repeated CTE.
    /// </summary>
    private static string[] ResourceMonitors_GetResourceMonitors
    {
        get
        {
            return new string[]
            {
"""
WITH resource_monitors AS (
    SELECT *
      FROM "ResourceMonitors_Extended"
     WHERE ("@Application_Id" IS NULL OR "Application_Id" = "@Application_Id")
       AND ("@SecureResource_Id" IS NULL OR "SecureResource_Id" = "@SecureResource_Id")
)
SELECT * FROM resource_monitors;
""",
"""
WITH resource_monitors AS (
    SELECT *
      FROM "ResourceMonitors_Extended"
     WHERE ("@Application_Id" IS NULL OR "Application_Id" = "@Application_Id")
       AND ("@SecureResource_Id" IS NULL OR "SecureResource_Id" = "@SecureResource_Id")
)
SELECT * FROM "ResourceMonitorStates"
 WHERE "ResourceMonitor_Id" IN (SELECT "ResourceMonitor_Id" FROM resource_monitors);
"""
            };
        }
    }

    /// <summary>
    /// Returns the server, then the environments it is assigned to in display sequence, then its
    /// server roles by name.
    /// </summary>
    private static string[] Servers_GetServer
    {
        get
        {
            return new string[]
            {
"""
SELECT *
  FROM "Servers"
 WHERE "Server_Id" = "@Server_Id";
""",
"""
SELECT *
  FROM "Environments_Extended"
 WHERE "Environment_Id" IN (SELECT "Environment_Id" FROM "EnvironmentServers" WHERE "Server_Id" = "@Server_Id")
 ORDER BY "Display_Sequence";
""",
"""
SELECT SR.*
  FROM "ServerRoleServers" SRS
       INNER JOIN "ServerRoles_Extended" SR
               ON SR."ServerRole_Id" = SRS."ServerRole_Id"
 WHERE SRS."Server_Id" = "@Server_Id"
 ORDER BY SR."ServerRole_Name";
"""
            };
        }
    }

    private static string[] Servers_SearchServers
    {
        get
        {
            return new string[]
            {
"""
WITH servers AS (
    SELECT S.*
      FROM "Servers" S
     WHERE ("@Has_ServerRole_Id" IS NULL 
            OR EXISTS(SELECT * 
                        FROM "ServerRoleServers" SR 
                       WHERE S."Server_Id" = SR."Server_Id" 
                         AND SR."ServerRole_Id" = "@Has_ServerRole_Id"))

       AND ("@In_Environment_Id" IS NULL 
            OR EXISTS(SELECT * 
                        FROM "EnvironmentServers" ES
                             CROSS JOIN LATERAL "Environments_GetAncestorEnvironments"(ES."Environment_Id") AE
                       WHERE S."Server_Id" = ES."Server_Id" 
                         AND AE."Environment_Id" = "@In_Environment_Id"))
)
SELECT * FROM servers
 ORDER BY "Server_Name";
""",
"""
WITH servers AS (
    SELECT S.*
      FROM "Servers" S
     WHERE ("@Has_ServerRole_Id" IS NULL 
            OR EXISTS(SELECT * 
                        FROM "ServerRoleServers" SR 
                       WHERE S."Server_Id" = SR."Server_Id" 
                         AND SR."ServerRole_Id" = "@Has_ServerRole_Id"))

       AND ("@In_Environment_Id" IS NULL 
            OR EXISTS(SELECT * 
                        FROM "EnvironmentServers" ES
                             CROSS JOIN LATERAL "Environments_GetAncestorEnvironments"(ES."Environment_Id") AE
                       WHERE S."Server_Id" = ES."Server_Id" 
                         AND AE."Environment_Id" = "@In_Environment_Id"))
)
SELECT * FROM "ServerRoleServers" SR 
 WHERE SR."Server_Id" IN (SELECT "Server_Id" FROM servers);
""",
"""
WITH servers AS (
    SELECT S.*
      FROM "Servers" S
     WHERE ("@Has_ServerRole_Id" IS NULL 
            OR EXISTS(SELECT * 
                        FROM "ServerRoleServers" SR 
                       WHERE S."Server_Id" = SR."Server_Id" 
                         AND SR."ServerRole_Id" = "@Has_ServerRole_Id"))

       AND ("@In_Environment_Id" IS NULL 
            OR EXISTS(SELECT * 
                        FROM "EnvironmentServers" ES
                             CROSS JOIN LATERAL "Environments_GetAncestorEnvironments"(ES."Environment_Id") AE
                       WHERE S."Server_Id" = ES."Server_Id" 
                         AND AE."Environment_Id" = "@In_Environment_Id"))
)
SELECT * FROM "EnvironmentServers_Extended" ES 
 WHERE ES."Server_Id" IN (SELECT "Server_Id" FROM servers);
"""
            };
        }
    }

    /// <summary>
    /// Fills values by position into the collection built by AddParameters, so both must see the
    /// same list in the same order. The first matching case wins. Structured inputs become one JSON
    /// array string. Non-string DbType.Object values become invariant text, so 1.5 gives "1.5"
    /// under any culture. YNIndicator becomes char or bool per the declared type. Strings lose NUL
    /// characters. An Unspecified DateTime is relabelled as UTC without shifting, while Local
    /// values and DateTimeOffset are converted to UTC. Null becomes DBNull.
    /// </summary>
    internal static void CopyValues(ReadOnlySpan<GenericDbParameter> parameters, NpgsqlParameterCollection collection)
    {
        for (int i = 0; i < parameters.Length; i++)
        {
            var npgsqlParam = collection[i];
            var p = parameters[i];
            var v = p.Value;
            object value;

            // ITableValuedInput items are first turned into SqlDataRecord, so both structured
            // forms share BuildJson.
            if (p.Structured && v is IEnumerable<ITableValuedInput> inputs)
                value = BuildJson(inputs.Select(x => x.ToSqlDataRecord()));
            else if (p.Structured && v is IEnumerable<SqlDataRecord> records)
                value = BuildJson(records);
            else if (p.DbType == DbType.Object && v is not (null or string))
                value = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            else if (v is YNIndicator ynInd)
                value = npgsqlParam.NpgsqlDbType == NpgsqlDbType.Char ? (object)(char)ynInd : (bool)ynInd;
            else if (v is string s)
                value = StrikeNulls(s);
            else if (v is DateTimeOffset dtOffset)
                value = dtOffset.ToUniversalTime();
            else if (v is DateTime dt)
                value = dt.Kind == DateTimeKind.Unspecified ? dt.SetKind(DateTimeKind.Utc) : dt.ToUniversalTime();
            else
                value = v ?? DBNull.Value;

            npgsqlParam.Value = value;
        }
    }
    /// <summary>
    /// Declares one typed, valueless parameter per input, in the same order. It reports whether any
    /// input is Output or InputOutput, which decides between CALL and SELECT and whether a first
    /// row is read for output values. Structured inputs become jsonb, strings with Size -1 become
    /// unbounded text, and everything else goes through ToNpgsqlDbType.
    /// </summary>
    internal static bool AddParameters(ReadOnlySpan<GenericDbParameter> parameters, NpgsqlParameterCollection collection)
    {
        bool hasOutParams = false;
        foreach (var p in parameters)
        {
            if (p.Structured)
            {
                collection.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Jsonb });
            }
            else if (p.DbType is DbType.AnsiString or DbType.String && p.Size == -1)
            {
                collection.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Text });
            }
            else
            {
                collection.Add(new NpgsqlParameter { NpgsqlDbType = ToNpgsqlDbType(p.DbType, p.Name) });
            }

            hasOutParams |= p.Direction is ParameterDirection.Output or ParameterDirection.InputOutput;
        }

        return hasOutParams;
    }
    internal static NpgsqlDbType ToNpgsqlDbType(DbType type, string columnName)
    {
        return type switch
        {
            DbType.AnsiString or DbType.String => NpgsqlDbType.Varchar,
            DbType.AnsiStringFixedLength or DbType.StringFixedLength
                => columnName.EndsWith("_Indicator") ? NpgsqlDbType.Boolean : NpgsqlDbType.Char,
            DbType.Int32 => NpgsqlDbType.Integer,
            DbType.Int64 => NpgsqlDbType.Bigint,
            DbType.Xml => NpgsqlDbType.Xml,
            DbType.Binary => NpgsqlDbType.Bytea,
            DbType.Decimal => NpgsqlDbType.Numeric,
            DbType.DateTime or DbType.DateTimeOffset => NpgsqlDbType.TimestampTz,
            DbType.Guid => NpgsqlDbType.Uuid,
            DbType.Object => NpgsqlDbType.Text,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Serializes records as a JSON array with one object per record, each field named by its
    /// column. NULL fields are left out of the object rather than written as null. Strings lose NUL
    /// characters, byte arrays become base64, and DateTime values are written as strings. Any other
    /// field type throws NotImplementedException, and an empty sequence gives "[]".
    /// </summary>
    private static string BuildJson(IEnumerable<SqlDataRecord> records)
    {
        using var stream = new TemporaryStream();
        // The relaxed encoder leaves non-ASCII and HTML-sensitive characters unescaped in the
        // output.
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            writer.WriteStartArray();

            foreach (var rec in records)
            {
                writer.WriteStartObject();
                for (int i = 0; i < rec.FieldCount; i++)
                {
                    if (!rec.IsDBNull(i))
                    {
                        writer.WritePropertyName(rec.GetName(i));
                        var t = rec.GetFieldType(i);
                        if (t == typeof(int))
                            writer.WriteNumberValue(rec.GetInt32(i));
                        else if (t == typeof(long))
                            writer.WriteNumberValue(rec.GetInt64(i));
                        else if (t == typeof(string))
                            writer.WriteStringValue(StrikeNulls(rec.GetString(i)));
                        else if (t == typeof(byte[]))
                            writer.WriteBase64StringValue(rec.GetSqlBytes(i).Value);
                        else if (t == typeof(bool))
                            writer.WriteBooleanValue(rec.GetBoolean(i));
                        else if (t == typeof(DateTime))
                            writer.WriteStringValue(rec.GetDateTime(i));
                        else if (t == typeof(decimal))
                            writer.WriteNumberValue(rec.GetDecimal(i));
                        else
                            throw new NotImplementedException();
                    }
                }

                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        // The writer's using block has already ended, so its output is flushed to the stream; the
        // stream is rewound so it can be read back from the start as text.
        stream.Position = 0;
        using var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding);
        return reader.ReadToEnd();
    }
    /// <summary>
    /// Removes NUL characters, which PostgreSQL text values cannot hold; null and empty strings are
    /// returned unchanged.
    /// </summary>
    private static string StrikeNulls(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        return s.Replace("\0", string.Empty);
    }
}
