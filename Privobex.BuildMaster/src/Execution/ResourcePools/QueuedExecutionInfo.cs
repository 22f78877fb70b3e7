/*
 * Represents an execution waiting for a server. Awaiting Task yields the assigned ServerInfo, an
 * exception, or cancellation when the construction token fires.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.BuildMaster.Execution.ResourcePools
{
    public sealed class QueuedExecutionInfo
    {
        private readonly TaskCompletionSource<ServerInfo> tcs = new TaskCompletionSource<ServerInfo>();
        public QueuedExecutionInfo(int executionId, CancellationToken cancellationToken)
        {
            this.ExecutionId = executionId;
            // If the token is already canceled, Register runs SetCanceled at once.
            cancellationToken.Register(SetCanceled);
        }

        public int ExecutionId { get; }
        public Task<ServerInfo> Task => tcs.Task;
        /// <summary>
        /// Each outcome is set with TrySet on a separate task, so the first one to run wins. The
        /// completion also runs off the caller's thread.
        /// </summary>
        public void SetComplete(ServerInfo server) => System.Threading.Tasks.Task.Factory.StartNew(() => this.tcs.TrySetResult(server));
        public void SetException(Exception ex) => System.Threading.Tasks.Task.Factory.StartNew(() => this.tcs.TrySetException(ex));
        private void SetCanceled() => System.Threading.Tasks.Task.Factory.StartNew(() => this.tcs.TrySetCanceled());
        public override string ToString() => $"Exec: {this.ExecutionId}; Task: {this.tcs.Task.Status}";
    }
}
