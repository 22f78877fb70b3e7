namespace Privobex.BuildMaster.Extensibility.Providers.Database;

/// <summary>
/// The outcome of running a change script against a database, with its log.
/// </summary>
public sealed class ExecutionResult
{
    public ExecutionResult(Results result, string log)
    {
        this.Result = result;
        this.Log = log;
    }

    public Results Result { get; }
    public string Log { get; }

    public enum Results
    {
        Success,
        Failed,
        Skipped
    }
}
