/*
 * Supplies a manual execution with its execution id, scoped log and cancellation token.
 */
using System.Threading;
using Privobex.BuildMaster.Execution;

namespace Privobex.BuildMaster.ManualExecutions
{
    public interface IManualExecutionContext
    {
        int ExecutionId { get; }
        ScopedExecutionLog Log { get; }
        CancellationToken CancellationToken { get; }
    }
}
