// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>The executer's own variable: holds a value of the type its name declares.</summary>
    public sealed class RuntimeVariable : ISettableRuntimeVariable
    {
        private RuntimeValue value;

        public RuntimeVariable(RuntimeVariableName name, RuntimeValue value)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.SetValue(value);
        }

        public RuntimeVariableName Name { get; }

        public RuntimeValue GetValue() => this.value;
        public void SetValue(RuntimeValue value)
        {
            if (value.ValueType != this.Name.Type)
                throw new ExecutionFailureException($"Cannot assign a {value.ValueType.ToString().ToLowerInvariant()} value to {this.Name}.");
            this.value = value;
        }
    }
}
