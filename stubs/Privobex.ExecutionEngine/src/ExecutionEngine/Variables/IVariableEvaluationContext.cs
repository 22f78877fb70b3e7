// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>
    /// What a <see cref="ProcessedString"/> asks when it meets $variable or $Function(...): the product
    /// (or the executer) resolves names here.
    /// </summary>
    public interface IVariableEvaluationContext
    {
        /// <summary>The variable's value, or null when it is not defined.</summary>
        RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName);
        /// <summary>The function's result for the evaluated arguments, or null when no such function exists.</summary>
        ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments);
    }
}
