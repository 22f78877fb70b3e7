// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>error;</c> raises the run's status to Error and goes on.</summary>
    public sealed class ErrorStatement : Statement
    {
        public ErrorStatement()
        {
        }

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write("error;");
    }
}
