// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Text;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>One part of a <see cref="ProcessedString"/>: literal text, a variable, a function call or a list/map literal.</summary>
    public abstract class TextValue
    {
        private protected TextValue()
        {
        }

        internal abstract ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context);
        internal abstract void WriteTo(StringBuilder text, bool inCollection);

        public override string ToString()
        {
            var text = new StringBuilder();
            this.WriteTo(text, false);
            return text.ToString();
        }
    }
}
