// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine
{
    /// <summary>Compares plan symbols (operation aliases, argument names) as scripts match them: without regard to case.</summary>
    public sealed class OtterScriptSymbolComparer : IEqualityComparer<string>
    {
        public static OtterScriptSymbolComparer Instance { get; } = new OtterScriptSymbolComparer();

        private OtterScriptSymbolComparer()
        {
        }

        public bool Equals(string x, string y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        public int GetHashCode(string obj) => obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
    }
}
