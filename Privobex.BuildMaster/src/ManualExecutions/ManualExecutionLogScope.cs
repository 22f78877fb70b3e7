/*
 * Writes one scope of a manual execution's log to the database and opens nested scopes beneath it.
 * A single static lock serializes the database writes from all scopes. After disposal, Log
 * silently drops messages and CreateChildScope throws.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.ManualExecutions
{
    public sealed class ManualExecutionLogScope : ILogSink, IDisposable
    {
        private static readonly object LogLock = new object();
        private readonly int executionId;
        private readonly int sequence;
        private bool disposed;

        public ManualExecutionLogScope(int executionId, int sequence)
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
                DB.Executions_AddLogEntry(this.executionId, this.sequence, (int)message.Level, PrivobexLib.UTF8Encoding.GetBytes(message.Message), DateTime.UtcNow, null);
            }
        }

        public ManualExecutionLogScope CreateChildScope(string name)
        {
            if (this.disposed)
                throw new ObjectDisposedException(nameof(ManualExecutionLogScope));

            lock (LogLock)
            {
                // This scope's sequence goes in as the parent, and the returned sequence
                // identifies the child, which must be disposed to complete it.
                var sequence = DB.Executions_CreateLogScope(this.executionId, PrivobexLib.UTF8Encoding.GetBytes(name), this.sequence, DateTime.UtcNow, null);
                return new ManualExecutionLogScope(this.executionId, sequence.Value);
            }
        }

        /// <summary>
        /// The implementation is explicit, so it is reachable only through using or an IDisposable
        /// cast; the flag makes repeat calls no-ops, so the scope is completed only once.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (!this.disposed)
            {
                lock (LogLock)
                {
                    DB.Executions_CompleteLogScope(this.executionId, this.sequence, DateTime.UtcNow, null, null);
                }

                this.disposed = true;
            }
        }
    }
}
