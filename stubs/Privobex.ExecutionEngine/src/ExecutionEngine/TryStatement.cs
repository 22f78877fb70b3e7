// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>try { ... } catch { ... }</c>: a failure in the first block runs the second instead of failing the run.</summary>
    public sealed class TryStatement : Statement
    {
        public TryStatement(ScopedStatementBlock tryBlock, ScopedStatementBlock catchBlock)
        {
            this.TryBlock = tryBlock ?? new ScopedStatementBlock();
            this.CatchBlock = catchBlock ?? new ScopedStatementBlock();
        }

        public ScopedStatementBlock TryBlock { get; }
        public ScopedStatementBlock CatchBlock { get; }

        internal override IEnumerable<ScopedStatementBlock> GetChildBlocks() => new[] { this.TryBlock, this.CatchBlock };

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("try");
            writer.WriteBlock(this.TryBlock);
            writer.Write("catch");
            writer.WriteBlock(this.CatchBlock);
        }
    }
}
