/*
 * Wraps an operation instance and turns its state into script arguments. Named arguments come from
 * ScriptAlias properties whose values differ from both their DefaultValue attribute and a freshly
 * constructed TOperation. Those are then overridden by raw strings set through the indexer, and
 * finally by entries in NamedArguments. The property named by DefaultPropertyAttribute supplies
 * the default argument instead, unless one is set explicitly. Output properties go through the
 * same collection step and are parsed into runtime variable names. Values are compared and
 * formatted by reflection, with special handling for properties declared as IEnumerable<T>.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations
{
    /// <summary>
    /// Wrapper for an operation, used by an <see cref="IOperationConverter"/>.
    /// </summary>
    /// <typeparam name="TOperation">The type of operation being converted.</typeparam>
    public sealed class ConvertedOperation<TOperation> : IConvertedOperation
        where TOperation : Operation, new()
    {
        /// <summary>
        /// The object whose property values are read by reflection; every argument is computed from
        /// it.
        /// </summary>
        private TOperation instance;
        private string explicitDefaultArgument;
        /// <summary>
        /// Raw string values keyed by CLR property name, not by alias; they are mapped to aliases
        /// only when arguments are collected.
        /// </summary>
        private Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertedOperation&lt;TOperation&gt;"/> class.
        /// </summary>
        public ConvertedOperation()
        {
            this.instance = new TOperation();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertedOperation&lt;TOperation&gt;"/> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        public ConvertedOperation(TOperation operation)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            this.instance = operation;
        }

        /// <summary>
        /// Converts an operation to a converted operation.
        /// </summary>
        /// <param name="operation">The operation to convert.</param>
        /// <returns>Converted version of <paramref name="operation"/></returns>
        public static implicit operator ConvertedOperation<TOperation>(TOperation operation) => new ConvertedOperation<TOperation>(operation);

        /// <summary>
        /// Property values to include.
        /// </summary>
        /// <param name="propertyName">PropertyInfo Name of Operation which we are to set the value</param>
        /// <returns>only applies to set</returns>
        public string this[string propertyName]
        {
            // Write-only: the value is stored as given, never formatted or compared against
            // defaults, and a later assignment to the same name replaces it.
            set { this.properties[propertyName] = value; }
        }

        /// <summary>
        /// Gets the dictionary of arguments to pass to the operation.
        /// </summary>
        public IDictionary<string, string> NamedArguments { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets or sets the default argument to use.
        /// </summary>
        public string DefaultArgument
        {
            // An explicit value wins even if it is an empty string, since only null falls back to
            // the value computed from the operation.
            get { return this.explicitDefaultArgument ?? this.GetDefaultArgumentFromOperation(); }
            set { this.explicitDefaultArgument = value; }
        }

        /// <summary>
        /// Gets or sets the optional server ID to execute the operation on.
        /// </summary>
        public int? ServerId { get; set; }

        Type IConvertedOperation.OperationType => typeof(TOperation);

        IDictionary<string, Privobex.ExecutionEngine.RuntimeVariableName> IConvertedOperation.GetOutputArguments()
        {
            // The fresh instance is the baseline; values equal to it are left out, and the values
            // that are kept are read from the wrapped instance.
            var instance = new TOperation();
            var outputProperties = from p in typeof(TOperation).GetProperties()
                                   where Attribute.IsDefined(p, typeof(OutputAttribute))
                                   where Attribute.IsDefined(p, typeof(ScriptAliasAttribute))
                                   select p;
            // A null default name means no indexer entry is skipped. Values that
            // RuntimeVariableName.TryParse rejects (returns null for) are dropped, including any
            // that came from the indexer or NamedArguments.
            return this.GetArgumentsFromProperties(instance, null, outputProperties)
                .Select(p => new { Key = p.Key, Var = Privobex.ExecutionEngine.RuntimeVariableName.TryParse(p.Value) })
                .Where(a => a.Var != null)
                .Select(a => new { Key = a.Key, Var = a.Var })
                .ToDictionary(p => p.Key, p => p.Var);
        }
        IDictionary<string, string> IConvertedOperation.GetNamedArguments()
        {
            var instance = new TOperation();
            var defaultArgName = typeof(TOperation).GetCustomAttribute<DefaultPropertyAttribute>()?.Name;

            // The default property is left out here because it is delivered through
            // DefaultArgument; output properties are left out because GetOutputArguments handles
            // them.
            var scriptAliasProperties = from p in typeof(TOperation).GetProperties()
                                        where p.Name != defaultArgName
                                        where !Attribute.IsDefined(p, typeof(OutputAttribute))
                                        where Attribute.IsDefined(p, typeof(ScriptAliasAttribute))
                                        select p;

            return this.GetArgumentsFromProperties(instance, defaultArgName, scriptAliasProperties);
        }

        /// <summary>
        /// Later steps overwrite earlier ones under the same case-insensitive alias: the instance's
        /// values first, then the indexer strings, then NamedArguments.
        /// </summary>
        private IDictionary<string, string> GetArgumentsFromProperties(TOperation defaultInstance, string defaultArgumentName, IEnumerable<PropertyInfo> scriptAliasProperties)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var p in scriptAliasProperties)
            {
                // set any properties marked with ScriptAlias that are not equal to the default value or the default instance value
                var val = p.GetValue(this.instance, null);
                if (val != null)
                {
                    var defaultValue = p.GetCustomAttribute<DefaultValueAttribute>()?.Value;
                    // Example: a string property with DefaultValue("") and value "" is equal to
                    // its default and is skipped, as is any value equal to the fresh instance's.
                    if (defaultValue == null || !ValuesAreEquivalent(p.PropertyType, val, defaultValue))
                    {
                        var defaultPropertyValue = p.GetValue(defaultInstance, null);
                        if (!ValuesAreEquivalent(p.PropertyType, defaultPropertyValue, val))
                        {
                            var formattedValue = FormatValue(p.PropertyType, val);
                            // Formatting returns null for a single-element IEnumerable<string>
                            // whose element is null, so such a property yields no argument.
                            if (formattedValue != null)
                            {
                                var alias = p.GetCustomAttribute<Privobex.Extensibility.ScriptAliasAttribute>().Alias;
                                result[alias] = formattedValue;
                            }
                        }
                    }
                }
            }

            // override with any custom values
            foreach (var p in this.properties)
            {
                // exclude default arg since that is added in a later step
                if (p.Key != defaultArgumentName)
                {
                    // Unlike the first loop, this one checks only for a ScriptAlias, so it ignores
                    // which properties the caller selected. The lookup by name is case-sensitive,
                    // and a name without a matching property or alias is ignored.
                    var alias = typeof(TOperation).GetProperty(p.Key)?.GetCustomAttribute<Privobex.Extensibility.ScriptAliasAttribute>()?.Alias;
                    if (alias != null && p.Value != null)
                        result[alias] = p.Value;
                }
            }

            // include custom named arguments
            foreach (var p in this.NamedArguments)
            {
                // Keys here are used as given and are not mapped to an alias, and a null value
                // does not remove an entry added earlier.
                if (p.Value != null)
                    result[p.Key] = p.Value;
            }

            return result;
        }
        /// <summary>
        /// Returns null when there is no DefaultPropertyAttribute, when no property has that name,
        /// or when the value is null or equal to a default. An indexer value for that property is
        /// returned before any of these comparisons.
        /// </summary>
        private string GetDefaultArgumentFromOperation()
        {
            var argName = typeof(TOperation).GetCustomAttribute<DefaultPropertyAttribute>()?.Name;
            if (!string.IsNullOrEmpty(argName))
            {
                var defaultArgProperty = typeof(TOperation).GetProperty(argName);
                if (defaultArgProperty != null)
                {
                    var value = this.properties.GetValueOrDefault(argName);
                    if (value != null)
                        return value;

                    var defaultArgValue = defaultArgProperty.GetValue(this.instance, null);
                    if (defaultArgValue == null)
                        return null;

                    // if the value is equal to the default value or the value used by a new operation
                    // then don't set it as an argument
                    var defaultValue = defaultArgProperty.GetCustomAttribute<DefaultValueAttribute>()?.Value;
                    if (defaultValue != null && ValuesAreEquivalent(defaultArgProperty.PropertyType, defaultArgValue, defaultValue))
                        return null;

                    var newOperation = new TOperation();
                    var newValue = defaultArgProperty.GetValue(newOperation, null);
                    // The same two-step default check as in GetArgumentsFromProperties, so that a
                    // default argument and a named argument are dropped under the same rule.
                    if (ValuesAreEquivalent(defaultArgProperty.PropertyType, defaultArgValue, newValue))
                        return null;
                    else
                        return FormatValue(defaultArgProperty.PropertyType, defaultArgValue);
                }
            }

            return null;
        }

        private static string FormatValue(Type type, object value)
        {
            if (value == null)
                return null;

            // Only properties declared exactly as IEnumerable<T> match; a List<T> or array
            // property falls through to ToString.
            if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var enumerableType = type.GetGenericArguments()[0];
                var parts = ((IEnumerable)value).Cast<object>().Select(v => FormatValue(enumerableType, v)).ToList();
                // Zero elements give "@()"; one element gives that element's text alone; two or
                // more are built as a ProcessedString of literal array items.
                if (parts.Count == 0)
                    return "@()";
                else if (parts.Count == 1)
                    return parts[0];
                else
                    return new ProcessedString(new ArrayTextValue(parts.Select(v => new LiteralTextValue(v)))).ToString();
            }

            return value.ToString();
        }
        private static bool ValuesAreEquivalent(Type type, object value1, object value2)
        {
            // Two nulls match here. For strings, null and "" are treated as equal by the next
            // check.
            if (object.ReferenceEquals(value1, value2))
                return true;

            if (type == typeof(string))
                return ((value1 as string) ?? string.Empty) == ((value2 as string) ?? string.Empty);

            // Both sides are turned into arrays, and their elements are compared in order and
            // recursively. Example: DefaultValue("a") against a value of ["a"] gives the arrays
            // ["a"] and ["a"], so they are equivalent.
            if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var enumerableType = type.GetGenericArguments()[0];
                var arr1 = GetArray(enumerableType, value1);
                var arr2 = GetArray(enumerableType, value2);

                if (arr1.Length != arr2.Length)
                    return false;

                for (int i = 0; i < arr1.Length; i++)
                {
                    if (!ValuesAreEquivalent(enumerableType, arr1.GetValue(i), arr2.GetValue(i)))
                        return false;
                }

                return true;
            }

            return object.Equals(value1, value2);
        }
        /// <summary>
        /// Turns a value into an array for element-by-element comparison; null becomes an empty
        /// array.
        /// </summary>
        private static Array GetArray(Type type, object instance)
        {
            if (instance == null)
            {
                return Array.CreateInstance(type, 0);
            }
            else
            {
                // A lone value whose runtime type is exactly the element type becomes a
                // one-element array, which lets a scalar DefaultValue match a one-item sequence.
                if (instance.GetType() == type)
                {
                    var arr = Array.CreateInstance(type, 1);
                    arr.SetValue(instance, 0);
                    return arr;
                }
                else
                {
                    // Enumerable.ToArray is invoked by reflection for the element type, so the
                    // instance must implement IEnumerable<T> for that exact T.
                    return (Array)typeof(Enumerable).GetMethod("ToArray").MakeGenericMethod(type).Invoke(null, new object[] { instance });
                }
            }
        }
    }
}
