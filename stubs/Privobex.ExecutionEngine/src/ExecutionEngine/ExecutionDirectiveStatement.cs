// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// <c>with retry = 3, async = group, credentials = name { ... }</c>: runs the block under these flags.
    /// The executer acts on retry and async; every flag is also a block property for the product.
    /// </summary>
    public sealed class ExecutionDirectiveStatement : BlockStatement
    {
        public ExecutionDirectiveStatement(IReadOnlyDictionary<string, string> flags, ScopedStatementBlock body)
            : base(body)
        {
            var copy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (flags != null)
            {
                foreach (var flag in flags)
                    copy[flag.Key] = flag.Value ?? string.Empty;
            }
            this.Flags = copy;
        }

        public IReadOnlyDictionary<string, string> Flags { get; }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("with " + string.Join(", ", this.Flags.Select(f => f.Key + " = " + ScriptWriter.FormatValue(f.Value))));
            writer.WriteBlock(this.Body);
        }
    }
}
