using Npgsql;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Runs alone, so the server's connection count moves only with this class's contexts.</summary>
[CollectionDefinition(nameof(DatabaseContextConnectionTests), DisableParallelization = true)]
public sealed class DatabaseContextConnectionCollection
{
}

/// <summary>Connections held by contexts, as the home page's active releases makes them.</summary>
[Collection(nameof(DatabaseContextConnectionTests))]
public sealed class DatabaseContextConnectionTests
{
    private static long CountConnections(NpgsqlConnection watcher)
    {
        using var cmd = new NpgsqlCommand("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database()", watcher);
        return (long)cmd.ExecuteScalar();
    }
    private static NpgsqlConnection OpenWatcher()
    {
        var watcher = new NpgsqlConnection(SchemaContext.ConnectionString + ";Pooling=false");
        watcher.Open();
        return watcher;
    }

    [Fact]
    public async Task ContextsNotDisposedHoldNoConnection()
    {
        using var watcher = OpenWatcher();
        await new DB.Context().Releases_GetReleasesAsync(null, Domains.ReleaseStatus.Active);
        var before = CountConnections(watcher);

        for (int i = 0; i < 30; i++)
            await new DB.Context().Releases_GetReleasesAsync(null, Domains.ReleaseStatus.Active);

        Assert.Equal(before, CountConnections(watcher));
    }
}
