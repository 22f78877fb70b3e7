using System.Data.Common;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// Base of the generated contexts. It runs the procedures on PostgreSQL when
/// <see cref="SharedConfig.PostgresEnabled"/> says so, otherwise on SQL Server, with the connection
/// string <see cref="SharedConfig"/> read for that database. On PostgreSQL each connection also
/// names the current user (see <see cref="DatabaseContext.SetGetUserNameDelegate"/>).
/// </summary>
public class BuildMasterDatabaseContext : DatabaseContext
{
    private readonly IProvider provider;

    public BuildMasterDatabaseContext()
    {
        this.provider = CreateProvider(keepConnection: false);
    }
    public BuildMasterDatabaseContext(bool commit)
        : base(commit)
    {
        this.provider = CreateProvider(commit);
    }

    protected override string GetConnectionString() => this.provider.ConnectionString;
    protected override DbConnection CreateConnection() => this.provider.Connect();
    protected override Task<DbConnection> CreateConnectionAsync() => this.provider.ConnectAsync();
    protected override IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
        => this.provider.Command(storedProcName, parameters, returnType, connection);

    private static IProvider CreateProvider(bool keepConnection)
    {
        SharedConfig.Initialize();
        return SharedConfig.PostgresEnabled ? new Postgres(keepConnection) : new SqlServer(keepConnection);
    }

    private interface IProvider
    {
        string ConnectionString { get; }
        DbConnection Connect();
        Task<DbConnection> ConnectAsync();
        IGenericDbCommand Command(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection);
    }

    private sealed class Postgres : PostgresDatabaseContext, IProvider
    {
        public Postgres(bool keepConnection)
            : base(keepConnection)
        {
            this.EnableUserContext = true;
        }

        public string ConnectionString => SharedConfig.PostgresConnectionString;
        protected override string GetConnectionString() => this.ConnectionString;

        public DbConnection Connect() => this.CreateConnection();
        public Task<DbConnection> ConnectAsync() => this.CreateConnectionAsync();
        public IGenericDbCommand Command(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
            => this.CreateCommand(storedProcName, parameters, returnType, connection);
    }

    private sealed class SqlServer : SqlServerDatabaseContext, IProvider
    {
        public SqlServer(bool keepConnection)
            : base(keepConnection)
        {
        }

        public string ConnectionString => SharedConfig.ConnectionString;
        protected override string GetConnectionString() => this.ConnectionString;

        public DbConnection Connect() => this.CreateConnection();
        public Task<DbConnection> ConnectAsync() => this.CreateConnectionAsync();
        public IGenericDbCommand Command(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
            => this.CreateCommand(storedProcName, parameters, returnType, connection);
    }
}
