// Stand-in for the maker's database extensions, for PostgreSQL only: the older model's database provider that the
// example extension's recipe (017) lists and runs its change scripts through; it works through the connection type.
using System.Threading;
using Npgsql;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.Extensibility.DatabaseConnections;

namespace Privobex.Extensions.Postgres.Legacy;

/// <summary>
/// A PostgreSQL database of the older extensibility model: the change scripts it runs are recorded as
/// <see cref="PostgresDatabaseConnection"/> records them; a failing script throws with its error.
/// </summary>
[ProviderProperties("PostgreSQL", "A PostgreSQL database: runs change scripts and records them in a table of the database.")]
public sealed class PostgresDatabaseProvider : DatabaseProviderBase, IChangeScriptProvider
{
    public override void ValidateConnection()
    {
        using var connection = new NpgsqlConnection(this.ConnectionString);
        connection.Open();
    }

    public bool IsDatabaseInitialized() => this.Run(c => c.GetStateAsync(CancellationToken.None)).IsInitialized;

    public void InitializeDatabase() => this.Run(async c => { await c.InitializeDatabaseAsync(CancellationToken.None); return 0; });

    public void ExecuteChangeScript(long numericReleaseNumber, int scriptId, string scriptName, string scriptText)
    {
        string error = null;
        this.Run(
            async c =>
            {
                c.MessageLogged += (s, e) => error = e.Level >= Diagnostics.MessageLevel.Error ? e.Message : error;
                await c.ExecuteChangeScriptAsync(new ChangeScriptId(scriptId, numericReleaseNumber), scriptName, scriptText, CancellationToken.None);
                return 0;
            }
        );
        if (error != null)
            throw new InvalidOperationException(error);
    }

    private T Run<T>(Func<PostgresDatabaseConnection, Task<T>> action)
    {
        using var connection = new PostgresDatabaseConnection { ConnectionString = this.ConnectionString };
        return Task.Run(() => action(connection)).GetAwaiter().GetResult();
    }
}
