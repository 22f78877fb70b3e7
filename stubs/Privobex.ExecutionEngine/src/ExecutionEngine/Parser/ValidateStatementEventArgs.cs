// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine.Parser
{
    /// <summary>Handed to <see cref="Compiler.GlobalValidateStatement"/> handlers once per compiled statement.</summary>
    public sealed class ValidateStatementEventArgs : EventArgs
    {
        private readonly List<string> errors = new List<string>();

        public ValidateStatementEventArgs(Statement statement)
        {
            this.Statement = statement ?? throw new ArgumentNullException(nameof(statement));
        }

        public Statement Statement { get; }
        public IReadOnlyList<string> Errors => this.errors;

        /// <summary>Reports an error; a plan with errors does not compile.</summary>
        public void AddError(string message) => this.errors.Add(message);
    }
}
