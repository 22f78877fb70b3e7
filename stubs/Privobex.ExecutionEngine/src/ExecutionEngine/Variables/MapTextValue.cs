// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>A map literal: %(key: value, key: value, ...). Keys are plain text; values may hold expansions.</summary>
    public sealed class MapTextValue : TextValue
    {
        /// <summary>Each value is read as plan text, so "$x" in a value stays a reference to $x.</summary>
        public MapTextValue(IEnumerable<KeyValuePair<string, string>> entries)
            : this((entries ?? Enumerable.Empty<KeyValuePair<string, string>>()).Select(e => new KeyValuePair<string, ProcessedString>(e.Key, ProcessedString.Parse(e.Value ?? string.Empty))))
        {
        }
        public MapTextValue(IEnumerable<KeyValuePair<string, ProcessedString>> entries)
        {
            this.Entries = (entries ?? Enumerable.Empty<KeyValuePair<string, ProcessedString>>()).ToList().AsReadOnly();
        }

        public IReadOnlyList<KeyValuePair<string, ProcessedString>> Entries { get; }

        internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
        {
            var values = new List<KeyValuePair<string, RuntimeValue>>(this.Entries.Count);
            foreach (var entry in this.Entries)
                values.Add(new KeyValuePair<string, RuntimeValue>(entry.Key, await entry.Value.EvaluateValueAsync(context).ConfigureAwait(false)));
            return new RuntimeValue(values);
        }

        internal override void WriteTo(StringBuilder text, bool inCollection)
        {
            text.Append("%(");
            for (int i = 0; i < this.Entries.Count; i++)
            {
                if (i > 0)
                    text.Append(", ");
                new LiteralTextValue(this.Entries[i].Key).WriteTo(text, true);
                text.Append(": ");
                this.Entries[i].Value.WriteTo(text, true);
            }
            text.Append(')');
        }
    }
}
