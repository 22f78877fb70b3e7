using Privobex.BuildMaster.Execution;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>A plan or module an operation (Invoke-Plan, Invoke-Module) runs inside the execution: same operations, agents and log.</summary>
public sealed class NestedExecution(PlanExecutionHost host, ScopedStatementBlock plan, CancellationToken cancellationToken) : INestedExecution
{
    private readonly CancellationTokenSource cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
    private IEnumerable<IRuntimeVariable> variables = [];

    public void Cancel() => this.cancellation.Cancel();
    public OperationProgress GetProgress() => null;
    public void SetAdditionalVariables(Dictionary<RuntimeVariableName, IRuntimeVariable> variables) => this.variables = variables.Values;

    public Task<ExecutionStatus> ExecuteAsync()
    {
        var executer = new ScriptExecuter(plan, host);
        executer.SetAdditionalVariables(this.variables);
        return executer.ExecuteAsync(this.cancellation.Token);
    }
}
