using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.ManualExecutions;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>What a manual or general execution (import, clone, backup, issue source, ...) runs with.</summary>
public sealed class GeneralExecutionContext(int executionId, ScopedExecutionLog log, CancellationToken cancellationToken) : IGeneralExecutionContext, IManualExecutionContext
{
    public int ExecutionId { get; } = executionId;
    public ScopedExecutionLog Log { get; } = log;
    public CancellationToken CancellationToken { get; } = cancellationToken;
}
