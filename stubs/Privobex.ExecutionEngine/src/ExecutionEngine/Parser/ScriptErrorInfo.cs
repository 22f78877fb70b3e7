// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine.Parser
{
    /// <summary>A compiler message: a syntax error, or an error a validator reported for a statement.</summary>
    public sealed class ScriptErrorInfo
    {
        public ScriptErrorInfo(ScriptErrorLevel level, int? lineNumber, string message)
        {
            this.Level = level;
            this.LineNumber = lineNumber;
            this.Message = message ?? string.Empty;
        }

        public ScriptErrorLevel Level { get; }
        public int? LineNumber { get; }
        public string Message { get; }

        public override string ToString() => this.LineNumber == null ? $"[{this.Level}] {this.Message}" : $"[{this.Level}] Line {this.LineNumber}: {this.Message}";
    }
}
