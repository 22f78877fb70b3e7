/*
 * Writes one execution's log messages to the database under a scope keyed by execution id and
 * sequence. Child scopes are created in the database, and disposing a scope marks it complete.
 * Every database call from every instance goes through one static lock, so calls never overlap
 * across scopes or threads. After disposal, Log drops messages without error and CreateChildScope
 * throws.
 */
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.GeneralExecutions;

public sealed class GeneralExecutionLogScope : ILogSink, IDisposable
{
    private static readonly object LogLock = new();

    private readonly int executionId;
    private readonly int sequence;
    private bool disposed;

    public GeneralExecutionLogScope(int executionId, int sequence)
    {
        this.executionId = executionId;
        this.sequence = sequence;
    }

    public void Log(IMessage message)
    {
        if (this.disposed)
            return;

        lock (LogLock)
        {
            Data.DB.Executions_AddLogEntry(
                this.executionId,
                this.sequence,
                (int)message.Level,
                PrivobexLib.UTF8Encoding.GetBytes(message.Message),
                DateTime.UtcNow,
                null
            );
        }
    }

    public GeneralExecutionLogScope CreateChildScope(string name)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(GeneralExecutionLogScope));

        lock (LogLock)
        {
            // The database assigns the child's sequence, taking this scope's sequence as its
            // parent. The child keeps the same execution id.
            var newSequence = Data.DB.Executions_CreateLogScope(this.executionId, PrivobexLib.UTF8Encoding.GetBytes(name), this.sequence, DateTime.UtcNow);
            return new GeneralExecutionLogScope(this.executionId, newSequence.Value);
        }
    }

    void IDisposable.Dispose()
    {
        if (!this.disposed)
        {
            lock (LogLock)
            {
                Data.DB.Executions_CompleteLogScope(this.executionId, this.sequence, DateTime.UtcNow);
            }
            // This flag is set only after the completion call returns, so if that call throws, a
            // later Dispose tries again.
            this.disposed = true;
        }
    }
}
