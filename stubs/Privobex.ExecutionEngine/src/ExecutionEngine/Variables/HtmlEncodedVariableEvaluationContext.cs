// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Net;

namespace Privobex.ExecutionEngine.Variables
{
    /// <summary>
    /// Like <see cref="EmptyVariableEvaluationContext"/>, but each value is HTML-encoded, so values put
    /// into an HTML template cannot add markup.
    /// </summary>
    public sealed class HtmlEncodedVariableEvaluationContext : EmptyVariableEvaluationContext
    {
        public HtmlEncodedVariableEvaluationContext(IEnumerable<KeyValuePair<string, string>> variables)
            : base(variables)
        {
        }

        protected override string FormatValue(string value) => WebUtility.HtmlEncode(value);
    }
}
