/*
 * Holds one settable runtime variable value. GetValue returns a default RuntimeValue while unset,
 * and SetValue accepts any first value but rejects, under a lock and with ArgumentException, a
 * later value whose ValueType differs.
 */
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.BuildMaster.Extensibility.Operations.OtterScript;

internal sealed class NestedRuntimeVariable(RuntimeVariableName name, RuntimeValue? initialValue = null) : ISettableRuntimeVariable
{
    private readonly object syncLock = new();
    private RuntimeValue? value = initialValue;

    public RuntimeVariableName Name { get; } = name;

    public RuntimeValue GetValue() => this.value ?? default;
    public void SetValue(RuntimeValue value)
    {
        lock (this.syncLock)
        {
            if (this.value != null && value.ValueType != this.value.Value.ValueType)
            {
                throw new ArgumentException($"Cannot assign a {value.ValueType} value to a {this.value.Value.ValueType} variable.");
            }

            this.value = value;
        }
    }
}
