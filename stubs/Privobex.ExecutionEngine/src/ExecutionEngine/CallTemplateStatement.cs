// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>call Module(Argument: value, Output => $var);</c>: runs a module (named template).</summary>
    public sealed class CallTemplateStatement : Statement
    {
        public CallTemplateStatement(QualifiedName templateName, IReadOnlyDictionary<string, string> arguments = null, IReadOnlyDictionary<string, RuntimeVariableName> outArguments = null)
        {
            this.TemplateName = templateName ?? throw new ArgumentNullException(nameof(templateName));
            this.Arguments = new Dictionary<string, string>(arguments?.ToDictionary(a => a.Key, a => a.Value ?? string.Empty) ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            this.OutArguments = new Dictionary<string, RuntimeVariableName>(outArguments?.ToDictionary(a => a.Key, a => a.Value) ?? new Dictionary<string, RuntimeVariableName>(), StringComparer.OrdinalIgnoreCase);
        }

        public QualifiedName TemplateName { get; }
        public IReadOnlyDictionary<string, string> Arguments { get; }
        public IReadOnlyDictionary<string, RuntimeVariableName> OutArguments { get; }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            var args = this.Arguments.Select(a => a.Key + ": " + ScriptWriter.FormatValue(a.Value))
                .Concat(this.OutArguments.Select(a => a.Key + " => " + a.Value));
            writer.Write("call " + this.TemplateName.FullName + "(" + string.Join(", ", args) + ");");
        }
    }
}
