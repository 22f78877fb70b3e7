/*
 * Execution identifier, cancellation token and scoped log for a general execution.
 */
using Privobex.BuildMaster.Execution;

namespace Privobex.BuildMaster.GeneralExecutions;

public interface IGeneralExecutionContext
{
    int ExecutionId { get; }
    CancellationToken CancellationToken { get; }
    ScopedExecutionLog Log { get; }
}
