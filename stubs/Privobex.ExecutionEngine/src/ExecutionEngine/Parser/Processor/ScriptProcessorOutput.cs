// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine.Parser.Processor
{
    /// <summary>What the compiler made of a plan: the statement tree (null when there are errors), the messages and the "##AH:" headers.</summary>
    public sealed class ScriptProcessorOutput
    {
        public ScriptProcessorOutput(ScopedStatementBlock script, IEnumerable<ScriptErrorInfo> errors, IEnumerable<string> additionalHeaders)
        {
            this.Script = script;
            this.Errors = (errors ?? Enumerable.Empty<ScriptErrorInfo>()).ToList().AsReadOnly();
            this.AdditionalHeaders = (additionalHeaders ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
        }

        public ScopedStatementBlock Script { get; }
        public IReadOnlyList<ScriptErrorInfo> Errors { get; }
        /// <summary>The text after "##AH:" of each header line, in order.</summary>
        public IReadOnlyList<string> AdditionalHeaders { get; }
    }
}
