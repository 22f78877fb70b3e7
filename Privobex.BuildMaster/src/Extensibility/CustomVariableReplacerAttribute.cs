using System;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Applied to a <see cref="CustomVariableReplacer"/> type to specify which <see cref="DynamicVariableReplacer"/> it applies to
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [UndisclosedAttribute]
    public sealed class CustomVariableReplacerAttribute : Attribute
    {
        /// <summary>
        /// The type is stored as given; nothing here checks it is a replacer type.
        /// </summary>
        public CustomVariableReplacerAttribute(Type customVariableReplacer)
        {
            this.CustomVariableReplacer = customVariableReplacer;
        }

        public Type CustomVariableReplacer { get; }
    }
}
