// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Text;
using System.Threading.Tasks;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>A reference to a variable: $name, @name, %name or ${name}.</summary>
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
