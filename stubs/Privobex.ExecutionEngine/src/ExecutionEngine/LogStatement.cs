// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine
{
    /// <summary><c>Log-Information text;</c> (also Log-Debug, Log-Warning, Log-Error); the text is expanded when it runs.</summary>
    public sealed class LogStatement : Statement
    {
        public LogStatement(LogLevel level, string message)
        {
            this.Level = level;
            this.Message = message ?? string.Empty;
        }

        public LogLevel Level { get; }
        public string Message { get; }

        internal static string GetOperationName(LogLevel level) => "Log-" + level;

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write(GetOperationName(this.Level) + " " + ScriptWriter.FormatValue(this.Message) + ";");
    }
}
