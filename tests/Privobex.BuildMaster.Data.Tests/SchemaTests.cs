using System.Data;
using Npgsql;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The schema in Privobex.BuildMaster/sql, applied by tests/run to a database of its own, called
/// through the product's PostgresDatabaseContext with the procedure names and arguments the DB.*
/// wrappers pass (their ArgFactory lists).
/// </summary>
public sealed class SchemaContext(string userName = null) : PostgresDatabaseContext(false)
{
    public static string ConnectionString => Environment.GetEnvironmentVariable("BUILDMASTER_TEST_SCHEMA_POSTGRES")
        ?? throw new InvalidOperationException("BUILDMASTER_TEST_SCHEMA_POSTGRES is not set: run the tests with tests/run, which creates the schema.");

    private static GenericDbParameter Int(string name, int? value, ParameterDirection direction = ParameterDirection.Input) => new(name, DbType.Int32, -1, direction, value);
    private static GenericDbParameter Str(string name, int size, string value) => new(name, DbType.AnsiString, size, ParameterDirection.Input, value);
    private static GenericDbParameter Yn(string name, YNIndicator? value) => new(name, DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, value);

    protected override string GetConnectionString()
    {
        this.EnableUserContext = userName != null;
        return ConnectionString;
    }
    protected override string UserName => userName;

    public int? Applications_CreateApplication(string Application_Name, string Application_Description = null) =>
        this.ExecuteScalar<int?>("Applications_CreateApplication",
        [
            Str("@Application_Name", 50, Application_Name), Str("@ReleaseNumber_Scheme_Name", 20, null), Str("@BuildNumber_Scheme_Name", 15, null),
            Int("@ApplicationGroup_Id", null), Str("@CreatedBy_User_Name", 255, null), new("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, null),
            Str("@ModifiedBy_User_Name", 255, null), new("@ModifiedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, null),
            Str("@Application_Description", -1, Application_Description), new("@ApplicationConfiguration_Xml", DbType.Xml, -1, ParameterDirection.Input, null),
            Str("@Raft_Name", 100, null), Int("@Application_Id", null, ParameterDirection.InputOutput)
        ], 11);
    public ApplicationRow Applications_GetApplication(int? Application_Id = null, string Application_Name = null) =>
        this.ExecuteRow<ApplicationRow>("Applications_GetApplication", [Int("@Application_Id", Application_Id), Str("@Application_Name", 50, Application_Name)]);
    public void Applications_DeactivateApplication(int? Application_Id) =>
        this.ExecuteNonQuery("Applications_DeactivateApplication", [Int("@Application_Id", Application_Id)]);
    public IList<ApplicationRow> Applications_GetApplications(int? Application_Count, YNIndicator? IncludeInactive_Indicator) =>
        this.EnumerateTable<ApplicationRow>("Applications_GetApplications", [Int("@Application_Count", Application_Count), Yn("@IncludeInactive_Indicator", IncludeInactive_Indicator)]).ToList();

    public void Releases_CreateOrUpdateRelease(int? Application_Id, string Release_Number, string Pipeline_Name, string Release_Name) =>
        this.ExecuteNonQuery("Releases_CreateOrUpdateRelease",
            [Int("@Application_Id", Application_Id), Str("@Release_Number", 50, Release_Number), Str("@Pipeline_Name", 100, Pipeline_Name), Str("@Release_Name", 50, Release_Name)]);
    /// <summary>Releases_GetRelease: two result sets (the release, its configuration file versions), as DB.Outputs reads them.</summary>
    public (IList<ReleaseRow> releases, IList<ReleaseConfigurationFileRow> files) Releases_GetRelease(int? Application_Id, string Release_Number)
    {
        using var result = this.Execute("Releases_GetRelease", [Int("@Application_Id", Application_Id), Str("@Release_Number", 50, Release_Number)]);
        return (ReadAndAdvance<ReleaseRow>(result), ReadAndAdvance<ReleaseConfigurationFileRow>(result));
    }

    public int? Builds_CreateBuild(int? Application_Id, int? Release_Id, string Build_Number, IEnumerable<ITableValuedInput> Variables_Table) =>
        this.ExecuteScalar<int?>("Builds_CreateBuild",
        [
            Int("@Application_Id", Application_Id), Int("@Release_Id", Release_Id), Str("@Build_Number", 50, Build_Number),
            new("@Variables_Table", Variables_Table), Str("@Pipeline_Name", 100, null),
            new("@BuildConfiguration_Xml", DbType.Xml, -1, ParameterDirection.Input, null), Int("@Build_Id", null, ParameterDirection.InputOutput)
        ], 6);
    public BuildRow Builds_GetBuildById(int? Build_Id) => this.ExecuteRow<BuildRow>("Builds_GetBuildById", [Int("@Build_Id", Build_Id)]);
    public IList<BuildVariableRow> BuildVariables(int buildId)
    {
        using var conn = new NpgsqlConnection(ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand("""SELECT "Variable_Name", "Variable_Value", "Sensitive_Indicator" FROM "BuildVariables" WHERE "Build_Id" = $1 ORDER BY 1""", conn);
        cmd.Parameters.Add(new NpgsqlParameter { Value = buildId });
        using var reader = cmd.ExecuteReader();
        var list = new List<BuildVariableRow>();
        while (reader.Read())
            list.Add(new BuildVariableRow { Variable_Name = reader.GetString(0), Variable_Value = (byte[])reader[1], Sensitive_Indicator = (YNIndicator)reader.GetBoolean(2) });
        return list;
    }

    public void Configuration_SetValue(string Key_Name, string Value_Text) =>
        this.ExecuteNonQuery("Configuration_SetValue", [Str("@Key_Name", 200, Key_Name), new("@Value_Text", DbType.String, -1, ParameterDirection.Input, Value_Text)]);
    public ConfigurationRow Configuration_GetValue(string Key_Name) => this.ExecuteRow<ConfigurationRow>("Configuration_GetValue", [Str("@Key_Name", 200, Key_Name)]);
    public void LogMessages_AddMessage(string Message_Text, int? Message_Level, string Category_Name) =>
        this.ExecuteNonQuery("LogMessages_AddMessage",
        [
            Str("@Message_Text", -1, Message_Text), Int("@Message_Level", Message_Level), Str("@Category_Name", 30, Category_Name),
            new("@Details_Bytes", DbType.Binary, -1, ParameterDirection.Input, null), Int("@Application_Id", null), Int("@EventListener_Id", null),
            Int("@Server_Id", null), Yn("@ShowNotification_Indicator", YNIndicator.Yes)
        ]);
    public IList<LogMessageRow> LogMessages_GetMessages(int? Row_Count, int? Message_Level, string Category_Name) =>
        this.EnumerateTable<LogMessageRow>("LogMessages_GetMessages",
        [
            Int("@Row_Count", Row_Count), Int("@Message_Level", Message_Level), Str("@Category_Name", 30, Category_Name),
            Int("@Application_Id", null), Int("@EventListener_Id", null), Int("@Server_Id", null)
        ]).ToList();
    public UserRow Users_GetUser(string User_Name) => this.ExecuteRow<UserRow>("Users_GetUser", [Str("@User_Name", 50, User_Name)]);
    public IList<PrivilegeRow> Security_GetPrivileges(string PrincipalType_Code) =>
        this.EnumerateTable<PrivilegeRow>("Security_GetPrivileges", [new("@PrincipalType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, PrincipalType_Code)]).ToList();
    public IList<UserGroupRow> Users_GetUserGroups(string User_Name) => this.EnumerateTable<UserGroupRow>("Users_GetUserGroups", [Str("@User_Name", 50, User_Name)]).ToList();
    public void Security_AddNamedUser(string User_Name) => this.ExecuteNonQuery("Security_AddNamedUser", [Str("@User_Name", 255, User_Name)]);
    public NamedUserRow Security_GetNamedUser(string User_Name, YNIndicator? SetLastAccessed_Indicator) =>
        this.ExecuteRow<NamedUserRow>("Security_GetNamedUser", [Str("@User_Name", 255, User_Name), Yn("@SetLastAccessed_Indicator", SetLastAccessed_Indicator)]);

    public int? Builds_PromoteBuild(int? Build_Id, string PromoteTo_PipelineStage_Name) =>
        this.ExecuteScalar<int?>("Builds_PromoteBuild",
        [
            Int("@Build_Id", Build_Id), Str("@Comments_Text", 255, null), Yn("@ForcePromotion_Indicator", YNIndicator.No),
            Str("@PromoteTo_PipelineStage_Name", 50, PromoteTo_PipelineStage_Name), Yn("@SetFurthestStage_Indicator", YNIndicator.Yes),
            Int("@Promotion_Id", null, ParameterDirection.InputOutput)
        ], 5);
    public void Artifacts_CreateOrReplaceArtifact(int? Build_Id, string Artifact_Name, int? Execution_Id, string Artifact_Path) =>
        this.ExecuteNonQuery("Artifacts_CreateOrReplaceArtifact",
            [Int("@Build_Id", Build_Id), Str("@Artifact_Name", 50, Artifact_Name), Int("@Execution_Id", Execution_Id), Str("@Artifact_Path", 250, Artifact_Path)]);
    /// <summary>Builds_GetBuildOverview: twelve result sets, read in the order DB.Outputs reads them (the first four and the promotions kept).</summary>
    public (BuildRow build, IList<BuildVariableRow> variables, IList<ArtifactRow> artifacts, IList<PromotionRow> promotions, int sets) Builds_GetBuildOverview(int? Build_Id)
    {
        using var result = this.Execute("Builds_GetBuildOverview", [Int("@Build_Id", Build_Id)]);
        var build = ReadAndAdvance<BuildRow>(result).SingleOrDefault();
        var variables = ReadAndAdvance<BuildVariableRow>(result);
        var artifacts = ReadAndAdvance<ArtifactRow>(result);
        for (int i = 0; i < 5; i++)
            ReadAndAdvance<SkippedRow>(result);
        var promotions = ReadAndAdvance<PromotionRow>(result);
        int sets = 9;
        for (; sets < 12; sets++)
            ReadAndAdvance<SkippedRow>(result);
        return (build, variables, artifacts, promotions, sets);
    }

    public int? Builds_InitiateBuildExecution(int? Promotion_Id, string Plan_Name) =>
        this.ExecuteScalar<int?>("Builds_InitiateBuildExecution",
        [
            Int("@Promotion_Id", Promotion_Id), Str("@Plan_Name", 255, Plan_Name), new("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, null),
            Str("@Environment_Name", 50, null), Int("@PipelineStageTarget_Index", 0), Int("@PipelineStageDeploymentExecution_Id", null),
            Int("@Execution_Id", null, ParameterDirection.InputOutput)
        ], 6);
    public void Executions_BeginExecution(int? Execution_Id) => this.ExecuteNonQuery("Executions_BeginExecution", [Int("@Execution_Id", Execution_Id)]);
    public int? Executions_CreateLogScope(int? Execution_Id, byte[] Scope_Name, int? Parent_Scope_Sequence) =>
        this.ExecuteScalar<int?>("Executions_CreateLogScope",
        [
            Int("@Execution_Id", Execution_Id), new("@Scope_Name", DbType.Binary, -1, ParameterDirection.Input, Scope_Name), Int("@Parent_Scope_Sequence", Parent_Scope_Sequence),
            new("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, DateTime.UtcNow), Int("@Scope_Sequence", null, ParameterDirection.InputOutput)
        ], 4);
    public void Executions_AddLogEntry(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, byte[] LogEntry_Text, int? LogEntry_Sequence) =>
        this.ExecuteNonQuery("Executions_AddLogEntry",
        [
            Int("@Execution_Id", Execution_Id), Int("@Scope_Sequence", Scope_Sequence), Int("@LogEntry_Level", LogEntry_Level),
            new("@LogEntry_Text", DbType.Binary, -1, ParameterDirection.Input, LogEntry_Text), new("@LogEntry_Date", DbType.DateTime, -1, ParameterDirection.Input, DateTime.UtcNow),
            Int("@LogEntry_Sequence", LogEntry_Sequence)
        ]);
    public void Executions_CompleteExecution(int? Execution_Id, string ExecutionStatus_Code) =>
        this.ExecuteNonQuery("Executions_CompleteExecution", [Int("@Execution_Id", Execution_Id), new("@ExecutionStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ExecutionStatus_Code)]);
    public IList<LogEntryRow> Executions_GetLogEntries(int? Execution_Id, YNIndicator? IncludeDebug_Indicator) =>
        this.EnumerateTable<LogEntryRow>("Executions_GetLogEntries",
            [Int("@Execution_Id", Execution_Id), Int("@Scope_Sequence", null), Int("@Minimum_Scope_HighestLogEntry_Level", null), Yn("@IncludeDebug_Indicator", IncludeDebug_Indicator)]).ToList();
    public ExecutionRow Builds_GetBuildExecution(int? Execution_Id) => this.ExecuteRow<ExecutionRow>("Builds_GetBuildExecution", [Int("@Execution_Id", Execution_Id)]);
}

public sealed class ApplicationRow
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string Application_Description { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public string CreatedBy_User_Name { get; set; }
}
public sealed class ReleaseRow
{
    public int Release_Id { get; set; }
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string Release_Number { get; set; }
    public string Pipeline_Name { get; set; }
    public string ReleaseStatus_Name { get; set; }
    public long Release_Sequence { get; set; }
    public int? Latest_Build_Id { get; set; }
}
public sealed class ReleaseConfigurationFileRow
{
    public int ConfigurationFile_Id { get; set; }
    public int? Version_Number { get; set; }
}
public sealed class BuildRow
{
    public int Build_Id { get; set; }
    public string Build_Number { get; set; }
    public string Release_Number { get; set; }
    public string Application_Name { get; set; }
    public string Pipeline_Name { get; set; }
    public string BuildStatus_Name { get; set; }
    public string CreatedBy_User_Name { get; set; }
}
public sealed class BuildVariableRow
{
    public string Variable_Name { get; set; }
    public byte[] Variable_Value { get; set; }
    public YNIndicator Sensitive_Indicator { get; set; }
}
public sealed class NamedUserRow
{
    public string User_Name { get; set; }
    public DateTime? LastAccessed_Date { get; set; }
}

public sealed class ConfigurationRow
{
    public string Key_Name { get; set; }
    public string Value_Text { get; set; }
}
public sealed class LogMessageRow
{
    public string Message_Text { get; set; }
    public int Message_Level { get; set; }
    public DateTime? Logged_Date { get; set; }
}
public sealed class UserRow
{
    public string User_Name { get; set; }
    public byte[] Password_Bytes { get; set; }
    public byte[] Salt_Bytes { get; set; }
    public YNIndicator LegacyPassword_Indicator { get; set; }
}
public sealed class UserGroupRow
{
    public string Group_Name { get; set; }
}
public sealed class PrivilegeRow
{
    public string Principal_Name { get; set; }
    public string Role_Name { get; set; }
    public string PrivilegeType_Code { get; set; }
}
/// <summary>A row of a result set the test reads past.</summary>
public sealed class SkippedRow
{
}
public sealed class ArtifactRow
{
    public string Artifact_Name { get; set; }
    public string Build_Number { get; set; }
    public DateTime? Created_Date { get; set; }
}
public sealed class PromotionRow
{
    public int Promotion_Id { get; set; }
    public string PipelineStage_Name { get; set; }
    public string PromotionStatus_Name { get; set; }
}
public sealed class LogEntryRow
{
    public int Scope_Sequence { get; set; }
    public int LogEntry_Sequence { get; set; }
    public int LogEntry_Level { get; set; }
    public byte[] LogEntry_Text { get; set; }
}
public sealed class ExecutionRow
{
    public int Execution_Id { get; set; }
    public string ExecutionStatus_Name { get; set; }
    public string ExecutionRunState_Code { get; set; }
    public string PipelineStage_Name { get; set; }
    public DateTime? ExecutionEnded_Date { get; set; }
}

/// <summary>A build variable as the deployment variable table type carries it.</summary>
public sealed class VariableEntry(string name, string value, bool sensitive) : ITableValuedInput
{
    private static readonly Microsoft.Data.SqlClient.Server.SqlMetaData[] Columns =
    [
        new("Variable_Name", SqlDbType.VarChar, 100), new("ValueType_Code", SqlDbType.Char, 1), new("Variable_Value", SqlDbType.VarBinary, -1),
        new("Sensitive_Indicator", SqlDbType.Char, 1), new("EvaluateVariables_Indicator", SqlDbType.Char, 1)
    ];
    public Microsoft.Data.SqlClient.Server.SqlDataRecord ToSqlDataRecord()
    {
        var record = new Microsoft.Data.SqlClient.Server.SqlDataRecord(Columns);
        record.SetString(0, name);
        record.SetString(1, "S");
        record.SetBytes(2, 0, System.Text.Encoding.UTF8.GetBytes(value), 0, System.Text.Encoding.UTF8.GetByteCount(value));
        record.SetString(3, sensitive ? "Y" : "N");
        record.SetString(4, "N");
        return record;
    }
}

public sealed class SchemaTests
{
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    [Fact]
    public void StartReadsConfigurationAndLogsErrors()
    {
        var key = Unique("Core.Setting.");
        var category = Unique("c");
        using var ctx = new SchemaContext();
        Assert.Null(ctx.Configuration_GetValue(key));
        ctx.Configuration_SetValue(key, "first");
        ctx.Configuration_SetValue(key, "second");
        Assert.Equal("second", ctx.Configuration_GetValue(key).Value_Text);

        ctx.LogMessages_AddMessage("a warning", 20, category);
        ctx.LogMessages_AddMessage("an error", 30, category);
        var errors = ctx.LogMessages_GetMessages(10, 30, category);
        Assert.Equal("an error", Assert.Single(errors).Message_Text);
        Assert.Equal(2, ctx.LogMessages_GetMessages(10, null, category).Count);
    }

    [Fact]
    public void NewDatabaseLetsTheAdministratorLogIn()
    {
        using var ctx = new SchemaContext();
        var admin = ctx.Users_GetUser("Admin");
        Assert.Equal(YNIndicator.No, admin.LegacyPassword_Indicator);
        using (var hash = new System.Security.Cryptography.Rfc2898DeriveBytes("Admin", admin.Salt_Bytes, 10000))
            Assert.Equal(admin.Password_Bytes, hash.GetBytes(20));
        Assert.Null(ctx.Users_GetUser("nobody"));

        Assert.Equal("Administrators", Assert.Single(ctx.Users_GetUserGroups("Admin")).Group_Name);
        var privilege = Assert.Single(ctx.Security_GetPrivileges("G"), p => p.Principal_Name == "Administrators");
        Assert.Equal("G", privilege.PrivilegeType_Code);
    }

    [Fact]
    public void LogInRecordsTheNamedUserAndActsAsThem()
    {
        var user = Unique("user");
        using var ctx = new SchemaContext(user);
        Assert.Null(ctx.Security_GetNamedUser(user, YNIndicator.No));

        ctx.Security_AddNamedUser(user);
        var named = ctx.Security_GetNamedUser(user, YNIndicator.Yes);
        Assert.Equal(user, named.User_Name);
        Assert.NotNull(named.LastAccessed_Date);

        var appId = ctx.Applications_CreateApplication(Unique("app"));
        Assert.Equal(user, ctx.Applications_GetApplication(appId).CreatedBy_User_Name);
    }

    [Fact]
    public void ApplicationIsCreatedReadBackAndDeactivated()
    {
        var name = Unique("app");
        var id = DB.Applications_CreateApplication(name, Application_Description: "the description");
        Assert.NotNull(id);

        var app = DB.Applications_GetApplication(Application_Name: name);
        Assert.Equal(id, app.Application_Id);
        Assert.Equal("the description", app.Application_Description);
        Assert.Equal(YNIndicator.Yes, app.Active_Indicator);

        DB.Applications_DeactivateApplication(id);
        Assert.DoesNotContain(DB.Applications_GetApplications(null, YNIndicator.No), a => a.Application_Id == id);
        Assert.Contains(DB.Applications_GetApplications(null, YNIndicator.Yes), a => a.Application_Id == id);
    }

    [Fact]
    public void DuplicateApplicationNameIsRefused()
    {
        var name = Unique("app");
        DB.Applications_CreateApplication(name);

        var ex = Assert.Throws<PostgresException>(() => DB.Applications_CreateApplication(name));
        Assert.Equal(PostgresErrorCodes.UniqueViolation, ex.SqlState);
        Assert.Contains(name, ex.MessageText);
    }

    [Fact]
    public void ReleaseIsCreatedUpdatedAndReadBackThroughItsBatch()
    {
        using var ctx = new SchemaContext();
        var appId = ctx.Applications_CreateApplication(Unique("app"));
        ctx.Releases_CreateOrUpdateRelease(appId, "1.0.0", "Standard", null);
        ctx.Releases_CreateOrUpdateRelease(appId, "1.1.0", "Standard", null);
        ctx.Releases_CreateOrUpdateRelease(appId, "1.0.0", "Other", "first");

        var (releases, files) = ctx.Releases_GetRelease(appId, "1.0.0");
        var release = Assert.Single(releases);
        Assert.Equal("Other", release.Pipeline_Name);
        Assert.Equal("Active", release.ReleaseStatus_Name);
        Assert.Equal(1, release.Release_Sequence);
        Assert.Empty(files);
        Assert.Equal(2, ctx.Releases_GetRelease(appId, "1.1.0").releases.Single().Release_Sequence);
    }

    [Fact]
    public void BuildIsCreatedWithItsVariablesAndNumberedInItsRelease()
    {
        using var ctx = new SchemaContext();
        var appId = ctx.Applications_CreateApplication(Unique("app"));
        ctx.Releases_CreateOrUpdateRelease(appId, "2.0", "Standard", null);
        var releaseId = ctx.Releases_GetRelease(appId, "2.0").releases.Single().Release_Id;

        var first = ctx.Builds_CreateBuild(appId, releaseId, null, [new VariableEntry("Color", "blue", false), new VariableEntry("Key", "s3cret", true)]);
        var second = ctx.Builds_CreateBuild(appId, releaseId, null, null);

        var build = ctx.Builds_GetBuildById(first);
        Assert.Equal("1", build.Build_Number);
        Assert.Equal("2.0", build.Release_Number);
        Assert.Equal("Standard", build.Pipeline_Name);
        Assert.Equal("Active", build.BuildStatus_Name);
        Assert.Equal("2", ctx.Builds_GetBuildById(second).Build_Number);
        Assert.Equal(second, ctx.Releases_GetRelease(appId, "2.0").releases.Single().Latest_Build_Id);

        var variables = ctx.BuildVariables(first.Value);
        Assert.Equal(["Color", "Key"], variables.Select(v => v.Variable_Name));
        Assert.Equal("blue", System.Text.Encoding.UTF8.GetString(variables[0].Variable_Value));
        Assert.Equal(YNIndicator.Yes, variables[1].Sensitive_Indicator);

        Assert.Throws<PostgresException>(() => ctx.Builds_CreateBuild(appId, releaseId, "1", null));
    }

    [Fact]
    public void BuildOverviewBatchReadsTheBuildWithItsContents()
    {
        using var ctx = new SchemaContext("overview-user");
        var appId = ctx.Applications_CreateApplication(Unique("app"));
        ctx.Releases_CreateOrUpdateRelease(appId, "3.0", "Standard", null);
        var buildId = ctx.Builds_CreateBuild(appId, ctx.Releases_GetRelease(appId, "3.0").releases.Single().Release_Id, null, [new VariableEntry("Color", "red", false)]);
        ctx.Artifacts_CreateOrReplaceArtifact(buildId, "Web", null, "/artifacts/web.zip");
        var promotionId = ctx.Builds_PromoteBuild(buildId, "Integration");

        var (build, variables, artifacts, promotions, sets) = ctx.Builds_GetBuildOverview(buildId);
        Assert.Equal(12, sets);
        Assert.Equal("overview-user", build.CreatedBy_User_Name);
        Assert.Equal("Color", Assert.Single(variables).Variable_Name);
        Assert.Equal("Web", Assert.Single(artifacts).Artifact_Name);
        var promotion = Assert.Single(promotions);
        Assert.Equal(promotionId, promotion.Promotion_Id);
        Assert.Equal("AwaitingExecution", promotion.PromotionStatus_Name);
        Assert.Null(ctx.Builds_GetBuildOverview(-1).build);
    }

    [Fact]
    public void ExecutionRunsWritesItsLogAndEnds()
    {
        using var ctx = new SchemaContext();
        var appId = ctx.Applications_CreateApplication(Unique("app"));
        var buildId = ctx.Builds_CreateBuild(appId, null, null, null);
        var executionId = ctx.Builds_InitiateBuildExecution(ctx.Builds_PromoteBuild(buildId, "Build"), "BuildPlan");
        Assert.Equal("Executing", ctx.Builds_GetBuildExecution(executionId).ExecutionStatus_Name);

        ctx.Executions_BeginExecution(executionId);
        var scope = ctx.Executions_CreateLogScope(executionId, System.Text.Encoding.UTF8.GetBytes("Main"), null);
        ctx.Executions_AddLogEntry(executionId, scope, 0, System.Text.Encoding.UTF8.GetBytes("debug"), 1);
        ctx.Executions_AddLogEntry(executionId, scope, 20, System.Text.Encoding.UTF8.GetBytes("warned"), 2);
        ctx.Executions_CompleteExecution(executionId, "W");

        var execution = ctx.Builds_GetBuildExecution(executionId);
        Assert.Equal("Warned", execution.ExecutionStatus_Name);
        Assert.Equal("C", execution.ExecutionRunState_Code);
        Assert.Equal("Build", execution.PipelineStage_Name);
        Assert.NotNull(execution.ExecutionEnded_Date);
        Assert.Equal("warned", System.Text.Encoding.UTF8.GetString(Assert.Single(ctx.Executions_GetLogEntries(executionId, YNIndicator.No)).LogEntry_Text));
        Assert.Equal([1, 2], ctx.Executions_GetLogEntries(executionId, YNIndicator.Yes).Select(e => e.LogEntry_Sequence));
    }
}
