// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>{ ... }</c>: a block of statements, usually with a description naming it.</summary>
    public sealed class AnonymousBlockStatement : BlockStatement
    {
        public AnonymousBlockStatement(ScopedStatementBlock body)
            : base(body)
        {
        }

        private protected override void WriteStatement(ScriptWriter writer) => writer.WriteBlock(this.Body);
    }
}
