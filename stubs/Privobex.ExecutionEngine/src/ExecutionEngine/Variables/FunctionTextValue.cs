// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>A call of a variable function: $Name(arg, ...), @Name(...) or %Name(...); the prefix is the type it returns.</summary>
    public sealed class FunctionTextValue : TextValue
    {
        public FunctionTextValue(RuntimeVariableName functionName, IEnumerable<ProcessedString> arguments)
        {
            this.FunctionName = functionName ?? throw new System.ArgumentNullException(nameof(functionName));
            this.Arguments = (arguments ?? Enumerable.Empty<ProcessedString>()).ToList().AsReadOnly();
        }

        public RuntimeVariableName FunctionName { get; }
        public IReadOnlyList<ProcessedString> Arguments { get; }

        internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
        {
            var args = new List<RuntimeValue>(this.Arguments.Count);
            foreach (var arg in this.Arguments)
                args.Add(await arg.EvaluateValueAsync(context).ConfigureAwait(false));

            var result = context == null ? null : await context.TryEvaluateFunctionAsync(this.FunctionName, args).ConfigureAwait(false);
            if (result == null)
                throw new ExecutionFailureException($"Unknown variable function {this.FunctionName}.");
            return result.Value;
        }

        internal override void WriteTo(StringBuilder text, bool inCollection)
        {
            text.Append(this.FunctionName).Append('(');
            for (int i = 0; i < this.Arguments.Count; i++)
            {
                if (i > 0)
                    text.Append(", ");
                this.Arguments[i].WriteTo(text, true);
            }
            text.Append(')');
        }
    }
}
