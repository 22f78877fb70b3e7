// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary><c>set $x = value;</c> (or <c>set local $x = value;</c>); the value is plan text, expanded when it runs.</summary>
    public sealed class AssignVariableStatement : Statement
    {
        public AssignVariableStatement(RuntimeVariableName variableName, string variableValue, VariableAssignmentMode mode = VariableAssignmentMode.Assert)
        {
            this.VariableName = variableName ?? throw new ArgumentNullException(nameof(variableName));
            this.VariableValue = variableValue ?? string.Empty;
            this.Mode = mode;
        }

        public RuntimeVariableName VariableName { get; }
        public string VariableValue { get; }
        public VariableAssignmentMode Mode { get; }

        private protected override void WriteStatement(ScriptWriter writer)
        {
            writer.Write("set " + (this.Mode == VariableAssignmentMode.Override ? "local " : string.Empty) + this.VariableName + " = " + ScriptWriter.FormatValue(this.VariableValue) + ";");
        }
    }
}
