// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// An operation call: <c>Namespace::Name positional (Argument: value, Output => $var);</c>.
    /// Argument values are plan text, expanded when the operation runs. Argument names compare without case.
    /// </summary>
    public sealed class ActionStatement : Statement
    {
        public ActionStatement(QualifiedName actionName, IReadOnlyDictionary<string, string> arguments = null, IEnumerable<string> positionalArguments = null, IReadOnlyDictionary<string, RuntimeVariableName> outArguments = null)
        {
            this.ActionName = actionName ?? throw new ArgumentNullException(nameof(actionName));
            this.Arguments = Copy(arguments, v => v ?? string.Empty);
            this.PositionalArguments = new ArgumentList(positionalArguments);
            this.OutArguments = Copy(outArguments, v => v ?? throw new ArgumentException("An output argument needs a variable.", nameof(outArguments)));
        }

        public QualifiedName ActionName { get; }
        public IReadOnlyDictionary<string, string> Arguments { get; }
        public ArgumentList PositionalArguments { get; }
        public IReadOnlyDictionary<string, RuntimeVariableName> OutArguments { get; }

        private static IReadOnlyDictionary<string, T> Copy<T>(IEnumerable<KeyValuePair<string, T>> source, Func<T, T> check)
        {
            var copy = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            if (source != null)
            {
                foreach (var pair in source)
                    copy[pair.Key] = check(pair.Value);
            }
            return copy;
        }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            var text = new StringBuilder(this.ActionName.FullName);
            foreach (var arg in this.PositionalArguments)
                text.Append(' ').Append(ScriptWriter.FormatValue(arg));

            var named = this.Arguments.Select(a => a.Key + ": " + ScriptWriter.FormatValue(a.Value))
                .Concat(this.OutArguments.Select(a => a.Key + " => " + a.Value))
                .ToList();
            if (named.Count > 0)
            {
                text.Append(this.PositionalArguments.Count > 0 ? " (" : "(");
                if (named.Count > 2)
                {
                    writer.Write(text.ToString());
                    writer.Indent++;
                    for (int i = 0; i < named.Count; i++)
                        writer.Write(named[i] + (i < named.Count - 1 ? "," : string.Empty));
                    writer.Indent--;
                    writer.Write(");");
                    return;
                }
                text.Append(string.Join(", ", named)).Append(')');
            }
            writer.Write(text.Append(';').ToString());
        }
    }
}
