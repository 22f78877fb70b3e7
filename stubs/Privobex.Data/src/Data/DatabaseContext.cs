// Replacement for the maker's data library: only the members this product calls.
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Privobex.Data;

/// <summary>
/// Calls stored procedures by name with <see cref="GenericDbParameter"/> arguments, on SQL Server
/// unless a provider derives from it and supplies the connection (<see cref="CreateConnection"/>)
/// and the command (<see cref="CreateCommand"/>). A context made with keepConnection uses one connection for all
/// its calls until it is disposed; otherwise each call opens a connection (from the provider's
/// pool) and closes it when done, except while a transaction is open.
/// </summary>
public abstract class DatabaseContext : IDisposable, IAsyncDisposable
{
    private static Func<string> getUserName;
    private readonly bool keepConnection;
    private DbConnection connection;
    private DbTransaction transaction;
    private bool disposed;

    protected DatabaseContext() : this(false)
    {
    }
    protected DatabaseContext(bool keepConnection) => this.keepConnection = keepConnection;

    /// <summary>Sets how contexts learn the name of the user on whose behalf they run (for auditing).</summary>
    public static void SetGetUserNameDelegate(Func<string> getUserName) => DatabaseContext.getUserName = getUserName;

    /// <summary>When true, providers pass <see cref="UserName"/> to the database on each new connection.</summary>
    public bool EnableUserContext { get; set; }
    /// <summary>The user on whose behalf the calls run (see <see cref="SetGetUserNameDelegate"/>).</summary>
    protected virtual string UserName => getUserName?.Invoke();
    /// <summary>Longest time in seconds a call may run before it is cancelled; 0 leaves the provider's default.</summary>
    public int Timeout { get; set; }

    protected virtual string GetConnectionString() => throw new InvalidOperationException($"{this.GetType().Name} has no connection string.");
    /// <summary>Returns a new, open connection; SQL Server unless a provider overrides it.</summary>
    protected virtual DbConnection CreateConnection()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            connection.Open();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
    protected virtual async Task<DbConnection> CreateConnectionAsync()
    {
        var connection = new SqlConnection(this.GetConnectionString());
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
    /// <summary>Prepares the call of a stored procedure on the connection; SQL Server unless a provider overrides it.</summary>
    protected virtual IGenericDbCommand CreateCommand(string storedProcName, ReadOnlySpan<GenericDbParameter> parameters, DatabaseCommandReturnType returnType, DbConnection connection)
        => new SqlServerCommand(storedProcName, parameters, (SqlConnection)connection, this.Timeout);

    public void BeginTransaction() => this.BeginTransaction(System.Data.IsolationLevel.Unspecified);
    public void BeginTransaction(System.Data.IsolationLevel isolationLevel)
    {
        if (this.transaction != null)
            throw new InvalidOperationException("A transaction is already open.");
        this.connection ??= this.CreateConnection();
        this.transaction = this.connection.BeginTransaction(isolationLevel);
    }
    public void CommitTransaction() => this.EndTransaction(true);
    public void RollbackTransaction() => this.EndTransaction(false);
    private void EndTransaction(bool commit)
    {
        var t = this.transaction ?? throw new InvalidOperationException("No transaction is open.");
        try
        {
            if (commit)
                t.Commit();
            else
                t.Rollback();
        }
        finally
        {
            t.Dispose();
            this.transaction = null;
            if (!this.keepConnection)
            {
                this.connection?.Dispose();
                this.connection = null;
            }
        }
    }

    protected void ExecuteNonQuery(string procedureName, GenericDbParameter[] parameters)
    {
        using var result = this.Execute(procedureName, parameters, DatabaseCommandReturnType.NonQuery);
        result.Reader.Dispose();
        result.CopyOutputValues(parameters);
    }
    protected async Task ExecuteNonQueryAsync(string procedureName, GenericDbParameter[] parameters)
    {
        using var result = await this.ExecuteAsync(procedureName, parameters, DatabaseCommandReturnType.NonQuery).ConfigureAwait(false);
        result.Reader.Dispose();
        result.CopyOutputValues(parameters);
    }
    /// <summary>Runs the procedure and returns the value its argument at <paramref name="outputIndices"/> has afterwards.</summary>
    protected T ExecuteScalar<T>(string procedureName, GenericDbParameter[] parameters, int outputIndices)
    {
        this.ExecuteNonQuery(procedureName, parameters);
        return (T)RowMapper<T>.ConvertValue(parameters[outputIndices].Value, typeof(T));
    }
    protected async Task<T> ExecuteScalarAsync<T>(string procedureName, GenericDbParameter[] parameters, int outputIndices)
    {
        await this.ExecuteNonQueryAsync(procedureName, parameters).ConfigureAwait(false);
        return (T)RowMapper<T>.ConvertValue(parameters[outputIndices].Value, typeof(T));
    }
    /// <summary>The first row of the first result set, or null when there is none.</summary>
    protected T ExecuteRow<T>(string procedureName, GenericDbParameter[] parameters)
    {
        using var result = this.Execute(procedureName, parameters);
        return result.Reader.Read() ? new RowMapper<T>(result.Reader).Read(result.Reader) : default;
    }
    protected async Task<T> ExecuteRowAsync<T>(string procedureName, GenericDbParameter[] parameters)
    {
        using var result = await this.ExecuteAsync(procedureName, parameters).ConfigureAwait(false);
        return await result.Reader.ReadAsync().ConfigureAwait(false) ? new RowMapper<T>(result.Reader).Read(result.Reader) : default;
    }
    /// <summary>The rows of the first result set, read as the sequence is enumerated.</summary>
    protected IEnumerable<T> EnumerateTable<T>(string procedureName, GenericDbParameter[] parameters)
    {
        using var result = this.Execute(procedureName, parameters);
        RowMapper<T> mapper = null;
        while (result.Reader.Read())
        {
            mapper ??= new RowMapper<T>(result.Reader);
            yield return mapper.Read(result.Reader);
        }
    }
    protected async Task<IList<T>> ExecuteTableAsync<T>(string procedureName, GenericDbParameter[] parameters)
    {
        using var result = await this.ExecuteAsync(procedureName, parameters).ConfigureAwait(false);
        return await ReadAndAdvanceAsync<T>(result).ConfigureAwait(false);
    }

    /// <summary>Runs the procedure and returns its open result; dispose it when done.</summary>
    protected IDbDataResult Execute(string procedureName, GenericDbParameter[] parameters = null, DatabaseCommandReturnType returnType = DatabaseCommandReturnType.TableSet)
    {
        this.CheckNotDisposed();
        // a context without a kept connection (such as one shared by many threads) opens one per call
        var owned = this.connection == null && !this.keepConnection;
        var conn = this.connection ?? this.CreateConnection();
        if (!owned)
            this.connection = conn;
        try
        {
            var command = this.CreateCommand(procedureName, parameters ?? [], returnType, conn);
            return DbDataResult.Start(command, this.transaction, owned ? conn : null, this.Timeout);
        }
        catch
        {
            if (owned)
                conn.Dispose();
            throw;
        }
    }
    protected async Task<IDbDataResult> ExecuteAsync(string procedureName, GenericDbParameter[] parameters = null, DatabaseCommandReturnType returnType = DatabaseCommandReturnType.TableSet)
    {
        this.CheckNotDisposed();
        var owned = this.connection == null && !this.keepConnection;
        var conn = this.connection ?? await this.CreateConnectionAsync().ConfigureAwait(false);
        if (!owned)
            this.connection = conn;
        try
        {
            var command = this.CreateCommand(procedureName, parameters ?? [], returnType, conn);
            return await DbDataResult.StartAsync(command, this.transaction, owned ? conn : null, this.Timeout).ConfigureAwait(false);
        }
        catch
        {
            if (owned)
                conn.Dispose();
            throw;
        }
    }

    /// <summary>Reads every row of the current result set as <typeparamref name="T"/>, then moves to the next set.</summary>
    public static IList<T> ReadAndAdvance<T>(IDbDataResult result)
    {
        var list = new List<T>();
        var reader = result.Reader;
        RowMapper<T> mapper = null;
        while (reader.Read())
        {
            mapper ??= new RowMapper<T>(reader);
            list.Add(mapper.Read(reader));
        }

        reader.NextResult();
        return list;
    }
    public static async Task<IList<T>> ReadAndAdvanceAsync<T>(IDbDataResult result)
    {
        var list = new List<T>();
        var reader = result.Reader;
        RowMapper<T> mapper = null;
        while (await reader.ReadAsync().ConfigureAwait(false))
        {
            mapper ??= new RowMapper<T>(reader);
            list.Add(mapper.Read(reader));
        }

        await reader.NextResultAsync().ConfigureAwait(false);
        return list;
    }

    private void CheckNotDisposed()
    {
        if (this.disposed)
            throw new ObjectDisposedException(this.GetType().Name);
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    public ValueTask DisposeAsync()
    {
        this.Dispose();
        return default;
    }
    /// <summary>Rolls back a transaction that was not committed and closes the kept connection.</summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.disposed || !disposing)
            return;
        this.disposed = true;
        try
        {
            this.transaction?.Rollback();
        }
        finally
        {
            this.transaction?.Dispose();
            this.transaction = null;
            this.connection?.Dispose();
            this.connection = null;
        }
    }
}
