using System.Data.Common;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Base of the generated contexts. It runs the procedures on PostgreSQL when
/// <see cref="SharedConfig.PostgresEnabled"/> says so, otherwise on SQL Server (the base context's
/// own connections and commands), with the connection string <see cref="SharedConfig"/> read for
/// that database. On PostgreSQL each connection also names the current user (see
/// <see cref="DatabaseContext.SetGetUserNameDelegate"/>).
/// </summary>
public class BuildMasterDatabaseContext : DatabaseContext
{
    private readonly Postgres postgres;

    public BuildMasterDatabaseContext()
    {
        this.postgres = CreatePostgres();
    }
    public BuildMasterDatabaseContext(bool commit)
        : base(commit)
    {
        this.postgres = CreatePostgres();
    }

    protected override string GetConnectionString() => this.postgres != null ? SharedConfig.PostgresConnectionString : SharedConfig.ConnectionString;

    protected override DbConnection CreateConnection() => this.postgres != null ? this.postgres.Connect() : base.CreateConnection();
    protected override Task<DbConnection> CreateConnectionAsync() => this.postgres != null ? this.postgres.ConnectAsync() : base.CreateConnectionAsync();
    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
    {
        return this.postgres != null
            ? this.postgres.Command(storedProcName, parameters, returnType, connection)
            : base.CreateCommand(storedProcName, parameters, returnType, connection);
    }

    public Task<Tables.NamedUsers> Security_GetNamedUserAsync(string User_Name) => this.ExecuteRowAsync<Tables.NamedUsers>("Security_GetNamedUser", new[]
    {
        new GenericDbParameter("@User_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, User_Name),
        new GenericDbParameter("@SetLastAccessed_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, null)
    });
    public Task Security_AddNamedUserAsync(string User_Name) => this.ExecuteNonQueryAsync("Security_AddNamedUser", new[]
    {
        new GenericDbParameter("@User_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, User_Name)
    });

    private static Postgres CreatePostgres()
    {
        SharedConfig.Initialize();
        return SharedConfig.PostgresEnabled ? new Postgres() : null;
    }

    /// <summary>
    /// Supplies the PostgreSQL connections and commands; it opens no connection of its own.
    /// </summary>
    private sealed class Postgres : PostgresDatabaseContext
    {
        public Postgres()
            : base(false)
        {
            this.EnableUserContext = true;
        }

        protected override string GetConnectionString() => SharedConfig.PostgresConnectionString;

        public DbConnection Connect() => this.CreateConnection();
        public Task<DbConnection> ConnectAsync() => this.CreateConnectionAsync();
        public IGenericDbCommand Command(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
            => this.CreateCommand(storedProcName, parameters, returnType, connection);
    }
}
