// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// An operation or module name, optionally with its namespace: "Name" or "Namespace::Name".
    /// Names compare without case.
    /// </summary>
    public sealed class QualifiedName : IEquatable<QualifiedName>
    {
        public QualifiedName(string name, string @namespace = null)
        {
            if (!IsLegalName(name))
                throw new ArgumentException("Invalid name: \"" + name + "\".", nameof(name));
            if (!string.IsNullOrEmpty(@namespace) && !IsLegalName(@namespace))
                throw new ArgumentException("Invalid namespace: \"" + @namespace + "\".", nameof(@namespace));
            this.Name = name;
            this.Namespace = string.IsNullOrEmpty(@namespace) ? null : @namespace;
        }

        public string Name { get; }
        /// <summary>Null when the name is unqualified.</summary>
        public string Namespace { get; }
        public string FullName => this.Namespace == null ? this.Name : this.Namespace + "::" + this.Name;

        internal static bool IsLegalName(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
                return false;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '-' && c != '.')
                    return false;
            }
            return true;
        }

        public static QualifiedName Parse(string text) => TryParse(text) ?? throw new FormatException("Invalid name: \"" + text + "\".");
        public static QualifiedName TryParse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            int index = text.IndexOf("::", StringComparison.Ordinal);
            string ns = index < 0 ? null : text.Substring(0, index);
            string name = index < 0 ? text : text.Substring(index + 2);
            if (!IsLegalName(name) || (ns != null && !IsLegalName(ns)))
                return null;
            return new QualifiedName(name, ns);
        }

        public static implicit operator QualifiedName(string name) => name == null ? null : Parse(name);

        public override string ToString() => this.FullName;
        public bool Equals(QualifiedName other) => other is not null && string.Equals(this.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => this.Equals(obj as QualifiedName);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.FullName);
    }
}
