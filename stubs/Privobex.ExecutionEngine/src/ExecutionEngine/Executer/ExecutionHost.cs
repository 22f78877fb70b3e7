// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// What the product supplies to a <see cref="ScriptExecuter"/>: its operations by name, its variables
    /// and variable functions, its modules, and where logs and described blocks go.
    /// </summary>
    public abstract class ExecutionHost
    {
        /// <summary>The operation with this name, or null when there is none (the statement then fails).</summary>
        public abstract IExecutableOperation TryGetOperation(QualifiedName operationName);
        /// <summary>Records a log message of the run (from log statements, failures and the engine itself).</summary>
        public abstract void Log(IExecuterContext context, LogLevel level, string message);

        /// <summary>A variable the plan does not define itself (configuration variables and the like), or null.</summary>
        public virtual RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName, IExecuterContext context) => null;
        /// <summary>The result of a variable function, or null when there is no such function.</summary>
        public virtual ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments, IExecuterContext context) => new ValueTask<RuntimeValue?>((RuntimeValue?)null);
        /// <summary>A module the plan calls but does not define, or null.</summary>
        public virtual NamedTemplate TryGetTemplate(QualifiedName templateName) => null;
        /// <summary>Called when a described block starts.</summary>
        public virtual void BeginScope(IExecuterContext context, ActiveNamedScope scope)
        {
        }
        /// <summary>Called when a described block ends; its status is set.</summary>
        public virtual void EndScope(IExecuterContext context, ActiveNamedScope scope)
        {
        }
    }
}
