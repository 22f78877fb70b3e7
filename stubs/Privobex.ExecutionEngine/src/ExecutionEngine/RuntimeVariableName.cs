// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// The name of a variable with its type: $name (scalar), @name (vector) or %name (map).
    /// Names hold letters, digits, underscores and hyphens, and compare without case.
    /// </summary>
    public sealed class RuntimeVariableName : IEquatable<RuntimeVariableName>
    {
        public RuntimeVariableName(string name, RuntimeValueType type)
        {
            if (!IsLegalVariableName(name))
                throw new ArgumentException("Invalid variable name: \"" + name + "\".", nameof(name));
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; }
        public RuntimeValueType Type { get; }

        public static bool IsLegalVariableName(string name)
        {
            if (string.IsNullOrEmpty(name) || name[0] == '-')
                return false;
            foreach (char c in name)
            {
                if (!IsNameChar(c) && c != '-')
                    return false;
            }
            return true;
        }
        internal static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        public static char GetPrefix(RuntimeValueType type) => type == RuntimeValueType.Vector ? '@' : type == RuntimeValueType.Map ? '%' : '$';
        internal static RuntimeValueType? TypeFromPrefix(char prefix) => prefix == '$' ? RuntimeValueType.Scalar : prefix == '@' ? RuntimeValueType.Vector : prefix == '%' ? RuntimeValueType.Map : (RuntimeValueType?)null;

        /// <summary>Parses "$name", "@name", "%name" or "${name}"; throws <see cref="FormatException"/> otherwise.</summary>
        public static RuntimeVariableName Parse(string text) => TryParse(text) ?? throw new FormatException("Invalid variable name: \"" + text + "\".");
        /// <summary>Like <see cref="Parse"/>, but returns null for text that is not a variable name.</summary>
        public static RuntimeVariableName TryParse(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Length < 2)
                return null;
            var type = TypeFromPrefix(text[0]);
            if (type == null)
                return null;
            var name = text.Substring(1);
            if (name.Length > 2 && name[0] == '{' && name[name.Length - 1] == '}')
                name = name.Substring(1, name.Length - 2);
            return IsLegalVariableName(name) ? new RuntimeVariableName(name, type.Value) : null;
        }

        public override string ToString() => GetPrefix(this.Type) + this.Name;

        public bool Equals(RuntimeVariableName other) => other is not null && this.Type == other.Type && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => this.Equals(obj as RuntimeVariableName);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name) ^ (int)this.Type;
        public static bool operator ==(RuntimeVariableName a, RuntimeVariableName b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(RuntimeVariableName a, RuntimeVariableName b) => !(a == b);
    }
}
