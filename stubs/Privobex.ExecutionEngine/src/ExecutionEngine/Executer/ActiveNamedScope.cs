// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>
    /// A described block while it runs: the executer opens one for each block with a description, so
    /// the product can group its log entries under the block's name.
    /// </summary>
    public sealed class ActiveNamedScope
    {
        public ActiveNamedScope(string name, ActiveNamedScope parent)
        {
            this.Name = name ?? string.Empty;
            this.Parent = parent;
            this.StartTime = DateTime.UtcNow;
        }

        public string Name { get; }
        public ActiveNamedScope Parent { get; }
        public DateTime StartTime { get; }
        /// <summary>Set by the executer when the block ends.</summary>
        public DateTime? EndTime { get; internal set; }
        public ExecutionStatus Status { get; internal set; }
        /// <summary>A slot for the product's own record of this scope (for example its log scope id).</summary>
        public object Tag { get; set; }
    }
}
