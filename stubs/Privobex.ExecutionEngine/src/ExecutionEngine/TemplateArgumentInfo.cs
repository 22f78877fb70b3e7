// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary>A parameter of a module: <c>$name</c>, <c>$name = default</c> or <c>out $name</c>.</summary>
    public sealed class TemplateArgumentInfo
    {
        public TemplateArgumentInfo(RuntimeVariableName name, bool isOut)
            : this(name, null, isOut)
        {
        }
        public TemplateArgumentInfo(RuntimeVariableName name, string defaultValue = null, bool isOut = false)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.DefaultValue = isOut ? null : defaultValue;
            this.IsOut = isOut;
        }

        public RuntimeVariableName Name { get; }
        /// <summary>Plan text used when the caller passes no value; null makes the argument required.</summary>
        public string DefaultValue { get; }
        public bool IsOut { get; }

        public override string ToString() => this.IsOut ? "out " + this.Name : this.DefaultValue == null ? this.Name.ToString() : this.Name + " = " + ScriptWriter.FormatValue(this.DefaultValue);
    }
}
