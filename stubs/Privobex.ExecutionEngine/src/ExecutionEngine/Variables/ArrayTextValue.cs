// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>A vector literal: @(item, item, ...).</summary>
    public sealed class ArrayTextValue : TextValue
    {
        public ArrayTextValue(IEnumerable<TextValue> items)
            : this((items ?? Enumerable.Empty<TextValue>()).Select(i => new ProcessedString(i)))
        {
        }
        public ArrayTextValue(IEnumerable<ProcessedString> items)
        {
            this.Items = (items ?? Enumerable.Empty<ProcessedString>()).ToList().AsReadOnly();
        }

        public IReadOnlyList<ProcessedString> Items { get; }

        internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
        {
            var values = new List<RuntimeValue>(this.Items.Count);
            foreach (var item in this.Items)
                values.Add(await item.EvaluateValueAsync(context).ConfigureAwait(false));
            return new RuntimeValue(values);
        }

        internal override void WriteTo(StringBuilder text, bool inCollection)
        {
            text.Append("@(");
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (i > 0)
                    text.Append(", ");
                this.Items[i].WriteTo(text, true);
            }
            text.Append(')');
        }
    }
}
