// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.Extensibility.Operations;

/// <summary>A plan run inside an operation, with the calling execution's host.</summary>
public interface INestedOtterScript
{
    /// <summary>The plan text that runs.</summary>
    string CompiledScript { get; }
    void SetAdditionalVariables(IReadOnlyDictionary<RuntimeVariableName, IRuntimeVariable> variables);
    Task<ExecutionStatus> ExecuteAsync(CancellationToken cancellationToken);
    OperationProgress GetProgress();
}
