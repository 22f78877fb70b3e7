// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>foreach server in @list { ... }</c>: runs the block once per item, with the property set to the item.</summary>
    public sealed class ContextIterationStatement : BlockStatement
    {
        public ContextIterationStatement(string contextType, string source, ScopedStatementBlock body)
            : base(body)
        {
            if (string.IsNullOrWhiteSpace(contextType))
                throw new ArgumentNullException(nameof(contextType));
            this.ContextType = contextType;
            this.Source = source ?? string.Empty;
        }

        public string ContextType { get; }
        /// <summary>Plan text that evaluates to a vector (or a scalar, taken as one item).</summary>
        public string Source { get; }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("foreach " + this.ContextType + " in " + ScriptWriter.FormatValue(this.Source));
            writer.WriteBlock(this.Body);
        }
    }
}
