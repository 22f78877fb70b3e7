// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>if condition { ... } else { ... }</c>.</summary>
    public sealed class PredicateStatement : Statement
    {
        public PredicateStatement(Predicate predicate, ScopedStatementBlock trueBlock, ScopedStatementBlock falseBlock = null)
        {
            this.Predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
            this.TrueBlock = trueBlock ?? new ScopedStatementBlock();
            this.FalseBlock = falseBlock ?? new ScopedStatementBlock();
        }

        public Predicate Predicate { get; }
        public ScopedStatementBlock TrueBlock { get; }
        public ScopedStatementBlock FalseBlock { get; }

        internal override IEnumerable<ScopedStatementBlock> GetChildBlocks() => new[] { this.TrueBlock, this.FalseBlock };

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("if " + this.Predicate);
            writer.WriteBlock(this.TrueBlock);
            if (this.FalseBlock.Statements.Count > 0)
            {
                writer.Write("else");
                writer.WriteBlock(this.FalseBlock);
            }
        }
    }
}
