namespace Privobex.BuildMaster.Extensibility.Providers.Database;

/// <summary>
/// A database provider that runs change scripts and records, in a table of its own in the target
/// database, which scripts have run.
/// </summary>
public interface IChangeScriptProvider
{
    /// <summary>Whether the database holds the table that records the scripts run.</summary>
    bool IsDatabaseInitialized();

    /// <summary>Creates the table that records the scripts run.</summary>
    void InitializeDatabase();

    /// <summary>Runs a script against the database and records it under its id and release.</summary>
    void ExecuteChangeScript(long numericReleaseNumber, int scriptId, string scriptName, string scriptText);
}
