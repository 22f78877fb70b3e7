using System;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Allows a way for pre-expanding variables in a <see cref="String"/> into something
    /// that is usable for a <see cref="VariableExpandingArgument"/> to expand.
    ///
    /// Useful when you want to support stored variables, but intercept the setting of
    /// the result value on the <see cref="PersistedConfiguration"/> set ro <see cref="ExecuterOperation"/>.
    /// </summary>
    public sealed class VariableExpandingField
    {
        /// <summary>
        /// A null value is allowed; only the setter is required, because expansion results are
        /// written back through it.
        /// </summary>
        public VariableExpandingField(string value, Action<string> setValue)
        {
            if (setValue == null)
                throw new ArgumentNullException("setvalue");

            this.Value = value;
            this.SetValue = setValue;
        }

        /// <summary>
        /// Gets the value to be replaced
        /// </summary>
        public string Value { get; private set; }
        /// <summary>
        /// Gets the method to set the replacement result back to the object holding the <see cref="VariableExpandingField"/>
        /// </summary>
        public Action<string> SetValue { get; private set; }
    }
}
