using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Execution;

/// <summary>
/// One scope of an execution's log: messages logged here are stored under the execution id and
/// the scope's sequence number; a child scope nests under it and is completed when disposed.
/// </summary>
public sealed class ScopedExecutionLog : ILogSink, IDisposable
{
    private static readonly object LogLock = new();

    private bool disposed;

    public ScopedExecutionLog(int executionId, int scopeSequence)
    {
        this.ExecutionId = executionId;
        this.ScopeSequence = scopeSequence;
    }

    public int ExecutionId { get; }
    public int ScopeSequence { get; }

    /// <summary>Opens a new top-level scope of the execution's log.</summary>
    public static ScopedExecutionLog Create(int executionId, string name) => Create(executionId, name, null);

    public void Log(IMessage message)
    {
        if (this.disposed || message == null)
            return;

        lock (LogLock)
        {
            Data.DB.Executions_AddLogEntry(this.ExecutionId, this.ScopeSequence, (int)message.Level, PrivobexLib.UTF8Encoding.GetBytes(message.Message ?? string.Empty), DateTime.UtcNow, null);
        }
    }

    public ScopedExecutionLog CreateChildScope(string name)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(ScopedExecutionLog));

        return Create(this.ExecutionId, name, this.ScopeSequence);
    }

    public void Dispose()
    {
        if (this.disposed)
            return;

        lock (LogLock)
        {
            Data.DB.Executions_CompleteLogScope(this.ExecutionId, this.ScopeSequence, DateTime.UtcNow);
        }
        this.disposed = true;
    }

    private static ScopedExecutionLog Create(int executionId, string name, int? parentSequence)
    {
        lock (LogLock)
        {
            var sequence = Data.DB.Executions_CreateLogScope(executionId, PrivobexLib.UTF8Encoding.GetBytes(name ?? string.Empty), parentSequence, DateTime.UtcNow);
            return new ScopedExecutionLog(executionId, sequence.Value);
        }
    }
}
