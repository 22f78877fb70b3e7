/*
 * Nested execution that can be cancelled, report progress, take extra variables, then run
 * asynchronously.
 */
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Execution;

public interface INestedExecution 
{
    void Cancel();
    OperationProgress GetProgress();
    void SetAdditionalVariables(Dictionary<RuntimeVariableName, IRuntimeVariable> variables);
    Task<ExecutionStatus> ExecuteAsync();
}
