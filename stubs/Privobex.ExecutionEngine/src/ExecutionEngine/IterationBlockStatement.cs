// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>foreach $item in @list { ... }</c>: runs the block once per item, with the variable set to the item.</summary>
    public sealed class IterationBlockStatement : BlockStatement
    {
        public IterationBlockStatement(RuntimeVariableName iteratorVariable, string source, ScopedStatementBlock body)
            : base(body)
        {
            this.IteratorVariable = iteratorVariable ?? throw new ArgumentNullException(nameof(iteratorVariable));
            this.Source = source ?? string.Empty;
        }

        public RuntimeVariableName IteratorVariable { get; }
        /// <summary>Plan text that evaluates to a vector (a map gives its keys).</summary>
        public string Source { get; }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("foreach " + this.IteratorVariable + " in " + ScriptWriter.FormatValue(this.Source));
            writer.WriteBlock(this.Body);
        }
    }
}
