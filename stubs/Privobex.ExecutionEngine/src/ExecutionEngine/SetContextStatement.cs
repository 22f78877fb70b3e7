// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>for server name { ... }</c> (or directory, role, deployable, ...): runs the block with that property set.</summary>
    public sealed class SetContextStatement : BlockStatement
    {
        public SetContextStatement(string contextType, string contextValue, ScopedStatementBlock body)
            : base(body)
        {
            if (string.IsNullOrWhiteSpace(contextType))
                throw new ArgumentNullException(nameof(contextType));
            this.ContextType = contextType;
            this.ContextValue = contextValue ?? string.Empty;
        }

        public string ContextType { get; }
        public string ContextValue { get; }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("for " + this.ContextType + " " + ScriptWriter.FormatValue(this.ContextValue));
            writer.WriteBlock(this.Body);
        }
    }
}
