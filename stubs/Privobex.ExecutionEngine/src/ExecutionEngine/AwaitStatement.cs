// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>await;</c> waits for every block started with "with async"; <c>await name;</c> only for those of that group.</summary>
    public sealed class AwaitStatement : Statement
    {
        public AwaitStatement(string token = null)
        {
            this.Token = string.IsNullOrWhiteSpace(token) ? null : token;
        }

        public string Token { get; }

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write(this.Token == null ? "await;" : "await " + ScriptWriter.FormatValue(this.Token) + ";");
    }
}
