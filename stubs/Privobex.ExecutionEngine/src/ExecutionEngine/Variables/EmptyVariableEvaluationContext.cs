// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>
    /// Resolves $name from a plain dictionary of scalar values (names without case) and knows no functions.
    /// </summary>
    public class EmptyVariableEvaluationContext : IVariableEvaluationContext
    {
        private readonly Dictionary<string, string> variables;

        public EmptyVariableEvaluationContext()
            : this(null)
        {
        }
        public EmptyVariableEvaluationContext(IEnumerable<KeyValuePair<string, string>> variables)
        {
            this.variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (variables != null)
            {
                foreach (var pair in variables)
                    this.variables[pair.Key] = pair.Value;
            }
        }

        public virtual RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName)
        {
            if (variableName == null || variableName.Type != RuntimeValueType.Scalar)
                return null;
            return this.variables.TryGetValue(variableName.Name, out var value) && value != null ? this.FormatValue(value) : (RuntimeValue?)null;
        }
        public virtual ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => new ValueTask<RuntimeValue?>((RuntimeValue?)null);

        protected virtual string FormatValue(string value) => value;
    }
}
