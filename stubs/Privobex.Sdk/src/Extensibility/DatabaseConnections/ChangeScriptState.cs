// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.DatabaseConnections;

/// <summary>Whether a database tracks change scripts, and which it has run.</summary>
public sealed class ChangeScriptState
{
    public ChangeScriptState(bool isInitialized, int changeScripterVersion = 0, IEnumerable<ChangeScriptExecutionRecord> scripts = null)
    {
        this.IsInitialized = isInitialized;
        this.ChangeScripterVersion = changeScripterVersion;
        this.Scripts = (scripts ?? []).ToList();
    }

    public bool IsInitialized { get; }
    public int ChangeScripterVersion { get; }
    public IReadOnlyList<ChangeScriptExecutionRecord> Scripts { get; }
}
