// Replacement for the maker's data library: only the members this product calls.
using System.Data.Common;

namespace Privobex.Data;

/// <summary>A running command with its reader; closes the connection it owns when disposed.</summary>
internal sealed class DbDataResult : IDbDataResult
{
    private readonly IGenericDbCommand command;
    private readonly DbConnection ownedConnection;
    private readonly CancellationTokenSource timeout;
    private IGenericDbReader reader;

    private DbDataResult(IGenericDbCommand command, DbConnection ownedConnection, CancellationTokenSource timeout)
    {
        this.command = command;
        this.ownedConnection = ownedConnection;
        this.timeout = timeout;
    }

    public IGenericDbReader Reader => this.reader;

    public static DbDataResult Start(IGenericDbCommand command, DbTransaction transaction, DbConnection ownedConnection, int timeoutSeconds)
    {
        var result = Prepare(command, transaction, ownedConnection, timeoutSeconds);
        try
        {
            result.timeout?.Token.Register(command.Cancel);
            result.reader = command.ExecuteReader();
            return result;
        }
        catch
        {
            result.Dispose();
            throw;
        }
    }
    public static async Task<DbDataResult> StartAsync(IGenericDbCommand command, DbTransaction transaction, DbConnection ownedConnection, int timeoutSeconds)
    {
        var result = Prepare(command, transaction, ownedConnection, timeoutSeconds);
        try
        {
            result.reader = await command.ExecuteReaderAsync(result.timeout?.Token ?? default).ConfigureAwait(false);
            return result;
        }
        catch
        {
            result.Dispose();
            throw;
        }
    }
    private static DbDataResult Prepare(IGenericDbCommand command, DbTransaction transaction, DbConnection ownedConnection, int timeoutSeconds)
    {
        if (transaction != null)
            command.Transaction = transaction;
        return new DbDataResult(command, ownedConnection, timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : null);
    }

    public void CopyOutputValues(ReadOnlySpan<GenericDbParameter> args) => this.command.CopyOutputValues(args);

    public void Dispose()
    {
        try
        {
            this.reader?.Dispose();
            this.command.Dispose();
        }
        finally
        {
            this.timeout?.Dispose();
            this.ownedConnection?.Dispose();
        }
    }
    public ValueTask DisposeAsync()
    {
        this.Dispose();
        return default;
    }
}
