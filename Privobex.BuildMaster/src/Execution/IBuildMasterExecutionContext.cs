/*
 * Execution context with a settable current log scope and a factory for nested executions.
 */
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.BuildMaster.Execution;

public interface IBuildMasterExecutionContext
{
    ActiveNamedScope? CurrentLogScope { get; set; }
    INestedExecution CreateNestedExecution(ScopedStatementBlock plan);
}
