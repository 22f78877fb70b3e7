// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>warn;</c> raises the run's status to Warning and goes on.</summary>
    public sealed class WarnStatement : Statement
    {
        public WarnStatement()
        {
        }

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write("warn;");
    }
}
