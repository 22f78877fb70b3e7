// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary>A statement that holds one block, which runs in a scope of its own.</summary>
    public abstract class BlockStatement : Statement
    {
        private protected BlockStatement(ScopedStatementBlock body)
        {
            this.Body = body ?? new ScopedStatementBlock();
        }

        public ScopedStatementBlock Body { get; }

        internal override IEnumerable<ScopedStatementBlock> GetChildBlocks() => new[] { this.Body };
    }
}
