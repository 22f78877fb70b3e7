// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Parser.Processor
{
    /// <summary><c>set global $x = value;</c>: sets the variable in the plan's outermost scope.</summary>
    public sealed class DeclareGlobalStatement : Statement
    {
        public DeclareGlobalStatement(RuntimeVariableName variableName, string variableValue)
        {
            this.VariableName = variableName ?? throw new ArgumentNullException(nameof(variableName));
            this.VariableValue = variableValue ?? string.Empty;
        }

        public RuntimeVariableName VariableName { get; }
        public string VariableValue { get; }

        private protected override void WriteStatement(ScriptWriter writer) => writer.Write("set global " + this.VariableName + " = " + ScriptWriter.FormatValue(this.VariableValue) + ";");
    }
}
