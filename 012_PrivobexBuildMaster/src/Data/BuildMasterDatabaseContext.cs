using System.Data.Common;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Base of the generated contexts. It runs the procedures on SQL Server, or on PostgreSQL when
/// <see cref="SharedConfig.PostgresEnabled"/> says so, and names the current user to the database.
/// </summary>
public class BuildMasterDatabaseContext : DatabaseContext
{
    private static Func<string> getUserName;
    private readonly Postgres postgres;

    public BuildMasterDatabaseContext()
    {
        this.postgres = CreatePostgres(false);
    }
    public BuildMasterDatabaseContext(bool commit)
        : base(commit)
    {
        this.postgres = CreatePostgres(commit);
    }

    /// <summary>
    /// Sets how the name of the user on whose behalf procedures run is found (the web application
    /// names the signed-in user, or SYSTEM).
    /// </summary>
    public static void SetGetUserNameDelegate(Func<string> getUserName) => BuildMasterDatabaseContext.getUserName = getUserName;

    internal static string CurrentUserName => getUserName?.Invoke();

    protected override string UserName => CurrentUserName;

    protected override string GetConnectionString()
    {
        SharedConfig.Initialize();
        return SharedConfig.PostgresEnabled ? SharedConfig.PostgresConnectionString : SharedConfig.ConnectionString;
    }

    protected override DbConnection CreateConnection() => this.postgres?.Connect() ?? base.CreateConnection();
    protected override Task<DbConnection> CreateConnectionAsync() => this.postgres?.ConnectAsync() ?? base.CreateConnectionAsync();
    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        return this.postgres != null
            ? this.postgres.Command(storedProcName, parameters, returnType, connection)
            : base.CreateCommand(storedProcName, parameters, returnType, connection);
    }

    private static Postgres CreatePostgres(bool commit)
    {
        SharedConfig.Initialize();
        return SharedConfig.PostgresEnabled ? new Postgres(commit) : null;
    }

    /// <summary>
    /// The PostgreSQL context whose connections and commands this context uses when PostgreSQL is
    /// the database; it sets the session's user name on each connection.
    /// </summary>
    private sealed class Postgres : PostgresDatabaseContext
    {
        public Postgres(bool keepConnection)
            : base(keepConnection)
        {
            this.EnableUserContext = true;
        }

        protected override string UserName => CurrentUserName;
        protected override string GetConnectionString() => SharedConfig.PostgresConnectionString;

        public DbConnection Connect() => this.CreateConnection();
        public Task<DbConnection> ConnectAsync() => this.CreateConnectionAsync();
        public IGenericDbCommand Command(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
            => this.CreateCommand(storedProcName, parameters, returnType, connection);
    }
}
