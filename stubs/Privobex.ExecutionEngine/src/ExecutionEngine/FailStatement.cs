// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>fail;</c> fails here: stops the block, as a failed operation does (a try/catch around it catches it).</summary>
    public sealed class FailStatement : Statement
    {
        public FailStatement()
        {
        }

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write("fail;");
    }
}
