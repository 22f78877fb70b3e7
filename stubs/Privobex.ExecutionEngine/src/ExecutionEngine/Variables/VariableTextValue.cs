// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>A reference to a variable: $name, @name, %name or ${name}; without such a variable, the function of that name.</summary>
    public sealed class VariableTextValue : TextValue
    {
        public VariableTextValue(RuntimeVariableName name)
        {
            this.Name = name ?? throw new System.ArgumentNullException(nameof(name));
        }

        public RuntimeVariableName Name { get; }

        internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
        {
            var value = context?.TryGetVariableValue(this.Name);
            // A name no variable has calls the variable function of that name without arguments ($ReleaseNumber).
            if (value == null && context != null)
                value = await context.TryEvaluateFunctionAsync(this.Name, new List<RuntimeValue>()).ConfigureAwait(false);
            if (value == null)
                throw new ExecutionFailureException($"Could not resolve variable {this.Name}.");
            return value.Value;
        }

        internal override void WriteTo(StringBuilder text, bool inCollection) => this.WriteName(text, false);
        internal void WriteName(StringBuilder text, bool braces)
        {
            text.Append(RuntimeVariableName.GetPrefix(this.Name.Type));
            if (braces || this.Name.Name.IndexOf('-') >= 0)
                text.Append('{').Append(this.Name.Name).Append('}');
            else
                text.Append(this.Name.Name);
        }
    }
}
