// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Text;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>Text taken as it is; written with a grave accent (`) before each character that would otherwise start an expansion.</summary>
    public sealed class LiteralTextValue : TextValue
    {
        public LiteralTextValue(string text)
        {
            this.Text = text ?? string.Empty;
        }

        public string Text { get; }

        internal override ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context) => new ValueTask<RuntimeValue>(new RuntimeValue(this.Text));

        internal override void WriteTo(StringBuilder text, bool inCollection)
        {
            foreach (char c in this.Text)
            {
                switch (c)
                {
                    case '`':
                    case '$':
                    case '@':
                    case '%':
                        text.Append('`').Append(c);
                        break;
                    case '\t':
                        text.Append("`t");
                        break;
                    case ',':
                    case '(':
                    case ')':
                    case ':':
                        if (inCollection)
                            text.Append('`');
                        text.Append(c);
                        break;
                    default:
                        text.Append(c);
                        break;
                }
            }
        }
    }
}
