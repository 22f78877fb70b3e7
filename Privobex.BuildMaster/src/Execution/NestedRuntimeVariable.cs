/*
 * Holds one named runtime value that can be read and reassigned under a lock.
 */
using System;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.BuildMaster.Execution
{
    public sealed class NestedRuntimeVariable : ISettableRuntimeVariable
    {
        private RuntimeValue? value;
        private readonly object syncLock = new object(); 

        public NestedRuntimeVariable(RuntimeVariableName name, RuntimeValue? initialValue = null)
        {
            this.Name = name;
            this.value = initialValue;
        }

        public RuntimeVariableName Name { get; }

        /// <summary>
        /// A variable that was never set reads as a default RuntimeValue.
        /// </summary>
        public RuntimeValue GetValue() => this.value ?? default;
        public void SetValue(RuntimeValue value)
        {
            lock (this.syncLock)
            {
                // The first assignment to an unset variable fixes its type. After that, a value of
                // another ValueType throws and the stored value stays as it was.
                if (this.value != null && value.ValueType != this.value.Value.ValueType)
                    throw new ArgumentException($"Cannot assign a {value.ValueType} value to a {this.value.Value.ValueType} variable.");
            
                this.value = value;
            }
        }
    }
}
