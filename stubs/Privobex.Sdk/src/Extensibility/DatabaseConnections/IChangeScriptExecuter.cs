// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;

namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>A database connection that runs change scripts and keeps their history in the database.</summary>
public interface IChangeScriptExecuter
{
    Task<ChangeScriptState> GetStateAsync(CancellationToken cancellationToken);
    Task InitializeDatabaseAsync(CancellationToken cancellationToken);
    Task ExecuteChangeScriptAsync(ChangeScriptId scriptId, string scriptName, string scriptText, CancellationToken cancellationToken);
}
