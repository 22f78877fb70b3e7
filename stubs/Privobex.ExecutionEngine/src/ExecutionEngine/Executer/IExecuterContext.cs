// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Threading;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// Where a statement runs: its variables (with those of the enclosing blocks), the block properties
    /// set by "for server ..." / "for directory ..." / "with ...", and the run's log.
    /// </summary>
    public interface IExecuterContext : IVariableEvaluationContext
    {
        /// <summary>Assigns the variable in the nearest block that has it, or creates it in this block.</summary>
        void SetVariableValue(RuntimeVariableName variableName, RuntimeValue value);
        /// <summary>The variables visible here: this block's and those of the enclosing blocks (the innermost of a name).</summary>
        IEnumerable<IRuntimeVariable> GetVariables();
        /// <summary>The innermost value of a block property (such as "server" or "directory"), or null.</summary>
        string GetContextValue(string contextType);
        void Log(LogLevel level, string message);
        ActiveNamedScope CurrentScope { get; }
        CancellationToken CancellationToken { get; }
    }
}
