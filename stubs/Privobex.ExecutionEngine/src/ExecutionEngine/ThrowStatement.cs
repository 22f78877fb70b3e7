// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>throw;</c> inside a catch block, fails again with the caught failure; elsewhere the same as fail.</summary>
    public sealed class ThrowStatement : Statement
    {
        public ThrowStatement()
        {
        }

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write("throw;");
    }
}
