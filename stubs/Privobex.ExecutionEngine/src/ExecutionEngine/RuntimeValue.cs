// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine
{
    /// <summary>
    /// A value at run time: a string (scalar), a list of values (vector) or a map of names to values.
    /// The default value is the empty scalar.
    /// </summary>
    public readonly struct RuntimeValue : IEquatable<RuntimeValue>
    {
        private static readonly RuntimeValue[] NoValues = new RuntimeValue[0];

        private readonly string scalar;
        private readonly RuntimeValue[] vector;
        private readonly Dictionary<string, RuntimeValue> map;

        public RuntimeValue(string value)
        {
            this.ValueType = RuntimeValueType.Scalar;
            this.scalar = value ?? string.Empty;
            this.vector = null;
            this.map = null;
        }
        public RuntimeValue(IEnumerable<RuntimeValue> values)
        {
            this.ValueType = RuntimeValueType.Vector;
            this.scalar = null;
            this.vector = values?.ToArray() ?? NoValues;
            this.map = null;
        }
        public RuntimeValue(IEnumerable<KeyValuePair<string, RuntimeValue>> values)
        {
            this.ValueType = RuntimeValueType.Map;
            this.scalar = null;
            this.vector = null;
            this.map = new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase);
            if (values != null)
            {
                foreach (var pair in values)
                    this.map[pair.Key] = pair.Value;
            }
        }
        public RuntimeValue(bool value) : this(value ? "true" : "false")
        {
        }
        public RuntimeValue(int value) : this(value.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        public RuntimeValueType ValueType { get; }

        /// <summary>The text of a scalar; null for a vector or a map.</summary>
        public string AsString() => this.ValueType == RuntimeValueType.Scalar ? (this.scalar ?? string.Empty) : null;
        /// <summary>The items of a vector; null for a scalar or a map.</summary>
        public IEnumerable<RuntimeValue> AsEnumerable() => this.ValueType == RuntimeValueType.Vector ? Array.AsReadOnly(this.vector ?? NoValues) : null;
        /// <summary>A copy of the entries of a map (names compared without case); null for a scalar or a vector.</summary>
        public IReadOnlyDictionary<string, RuntimeValue> AsDictionary() => this.ValueType == RuntimeValueType.Map ? new Dictionary<string, RuntimeValue>(this.map, StringComparer.OrdinalIgnoreCase) : null;
        /// <summary>true or false for the scalars "true"/"false" (any case); null otherwise.</summary>
        public bool? AsBoolean()
        {
            var s = this.AsString();
            if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
                return false;
            return null;
        }

        public static implicit operator RuntimeValue(string value) => new RuntimeValue(value);

        /// <summary>A scalar gives its text; a vector or map gives its literal form, e.g. @(a, b) or %(k: v).</summary>
        public override string ToString()
        {
            if (this.ValueType == RuntimeValueType.Scalar)
                return this.scalar ?? string.Empty;
            return ProcessedString.FromRuntimeValue(this).ToString();
        }

        public bool Equals(RuntimeValue other)
        {
            if (this.ValueType != other.ValueType)
                return false;
            switch (this.ValueType)
            {
                case RuntimeValueType.Scalar:
                    return this.AsString() == other.AsString();
                case RuntimeValueType.Vector:
                    return this.AsEnumerable().SequenceEqual(other.AsEnumerable());
                default:
                    var a = this.AsDictionary();
                    var b = other.AsDictionary();
                    return a.Count == b.Count && a.All(p => b.TryGetValue(p.Key, out var v) && v.Equals(p.Value));
            }
        }
        public override bool Equals(object obj) => obj is RuntimeValue v && this.Equals(v);
        public override int GetHashCode() => this.ValueType == RuntimeValueType.Scalar ? this.AsString().GetHashCode() : (int)this.ValueType;
        public static bool operator ==(RuntimeValue a, RuntimeValue b) => a.Equals(b);
        public static bool operator !=(RuntimeValue a, RuntimeValue b) => !a.Equals(b);
    }
}
