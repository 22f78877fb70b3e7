/*
 * Copies the arguments of a parsed script action statement onto an operation object, and later
 * copies the object's outputs back into script variables. SetProperties must run before
 * ReadOutputs on the same target. On the custom-mapper path it seeds the OutArguments dictionary
 * that ReadOutputs reads. On the reflection path it fills properties found through ScriptAlias,
 * DefaultProperty and DefaultValue attributes, redirecting to a template object when the target is
 * a template container. Argument text is evaluated through ProcessedString against the variable
 * context, CoerceValue turns each RuntimeValue into the declared property type, and
 * GetVariableValue does the reverse for outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Credentials;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Collections;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.ExecutionEngine.Mapping; // these types now live in the SDK's and the engine's namespaces
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;

namespace Privobex.BuildMaster.PlanExecuter
{
    public static class ScriptPropertyMapper
    {
        /// <summary>
        /// Targets implementing ICustomArgumentMapper receive evaluated values in dictionaries and
        /// do their own mapping; every other target is filled through reflection. Only the first
        /// positional argument is used, as the default argument; any further positional arguments
        /// are ignored.
        /// </summary>
        public static void SetProperties(object target, ActionStatement action, IVariableEvaluationContext variableContext)
        {
            string defaultArg = action.PositionalArguments.Count > 0 ? action.PositionalArguments[0] : null;
            var namedArgs = action.Arguments;

            if (target is ICustomArgumentMapper custom)
            {
                // DefaultArgument is assigned only when a positional argument exists, so otherwise
                // it is left untouched.
                if (defaultArg != null)
                    custom.DefaultArgument = ProcessedString.Parse(defaultArg).Evaluate(variableContext);

                // Keys compare ignoring case, so named arguments that differ only in case collapse
                // to one entry, with the later one winning.
                var properties = new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase);
                foreach (var arg in namedArgs)
                    properties[arg.Key] = ProcessedString.Parse(arg.Value).Evaluate(variableContext);

                custom.NamedArguments = properties;

                // Each declared output name is mapped to an empty value up front; ReadOutputs
                // copies back only names present in this dictionary.
                var outputs = Enumerable.ToDictionary(action.OutArguments.Keys, k => k, v => new RuntimeValue(String.Empty), StringComparer.OrdinalIgnoreCase);
                custom.OutArguments = outputs;
            }
            else
            {
                var type = target.GetType();

                // When the target implements ITemplateContainer<T>, properties are mapped onto its
                // Template object of type T instead, created with T's parameterless constructor if
                // Template is null.
                var templateType = ExtractTemplateContainerType(type);
                if (templateType != null)
                {
                    type = templateType;
                    // The property is looked up on the closed interface type, so it is found even
                    // when the class implements Template explicitly.
                    var containerProp = typeof(ITemplateContainer<>).MakeGenericType(templateType).GetProperty("Template");
                    var template = containerProp.GetValue(target);
                    if (template == null)
                    {
                        template = Activator.CreateInstance(type);
                        containerProp.SetValue(target, template);
                    }

                    target = template;
                }

                if (defaultArg != null)
                {
                    // The positional argument goes to the property named by
                    // DefaultPropertyAttribute on the mapped type; if the attribute or the named
                    // property is missing, the argument is dropped without error.
                    var attr = type.GetCustomAttribute<System.ComponentModel.DefaultPropertyAttribute>();
                    if (attr != null)
                    {
                        var property = type.GetProperty(attr.Name);
                        if (property != null)
                            SetPropertyValue(target, variableContext, defaultArg, property);
                    }
                }

                // Reflects on the runtime type of target, which is the template instance when a
                // template container was found. Only defaults declared as strings are expanded and
                // coerced; non-string DefaultValue attributes are ignored here. A default is taken only
                // by a property the statement leaves unset, and not by an output (its default names
                // the variable it is read into).
                var given = new HashSet<string>(type.GetProperties().Where(p => p.GetCustomAttributes<ScriptAliasAttribute>().Any(a => namedArgs.Keys.Contains(a.Alias, OtterScriptSymbolComparer.Instance))).Select(p => p.Name));
                // The default property counts as given, so its DefaultValue below cannot overwrite
                // the positional argument.
                if (defaultArg != null)
                    given.Add(type.GetCustomAttribute<System.ComponentModel.DefaultPropertyAttribute>()?.Name ?? string.Empty);
                var baseProperties = target.GetType().GetBaseTypes()
                    .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty), (t, p) => new { Type = t, Property = p })
                    .Select(a => new { Attribute = a.Property.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>(), a.Property })
                    .Where(a => a.Attribute != null && !given.Contains(a.Property.Name) && !Attribute.IsDefined(a.Property, typeof(OutputAttribute)))
                    .Where(a => a.Attribute.Value is string)
                    .GroupBy(a => a.Property)
                    .Select(a => new { Property = a.Key, Value = (string)a.First().Attribute.Value });

                // Each remaining default string goes through SetPropertyValue, so it is
                // variable-expanded and coerced exactly like a script argument.
                foreach (var p in baseProperties)
                {
                    var property = p.Property;
                    var propertyValue = p.Value;

                    SetPropertyValue(target, variableContext, propertyValue, property);
                }

                // Builds an alias-to-property lookup over input properties only; when several
                // properties share an alias, the first one found wins. Aliases are matched with
                // OtterScriptSymbolComparer, as when the given set was built.
                var propertiesByName = type.GetBaseTypes()
                    .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty), (t, p) => new { Type = t, Property = p })
                    .SelectMany(a => a.Property.GetCustomAttributes<ScriptAliasAttribute>(), (a, b) => new { Attribute = b, Type = a.Type, Property = a.Property })
                    .Where(a => !Attribute.IsDefined(a.Property, typeof(OutputAttribute)))
                    .Select(a => new { Alias = a.Attribute.Alias, Property = a.Property })
                    .GroupBy(a => a.Alias, a => a.Property, OtterScriptSymbolComparer.Instance)
                    .ToDictionary(g => g.Key, g => g.First(), OtterScriptSymbolComparer.Instance);

                // Named arguments whose name matches no alias are skipped silently rather than
                // reported.
                foreach (var kvp in namedArgs)
                {
                    var property = propertiesByName.GetValueOrDefault(kvp.Key);
                    if (property == null)
                        continue;

                    SetPropertyValue(target, variableContext, kvp.Value, property);
                }

                // SetValues runs after every assignment above, so it sees the final property
                // values.
                if (target is IHasCredentials hasCredentials)
                {
                    hasCredentials.SetValues();
                }
            }
        }

        /// <summary>
        /// Copies results into script variables after the operation has run; each pair maps an
        /// output name to the variable that receives it.
        /// </summary>
        public static void ReadOutputs(object target, IEnumerable<KeyValuePair<string, RuntimeVariableName>> variables, IExecuterContext executerContext)
        {
            if (target is ICustomArgumentMapper custom)
            {
                foreach (var variable in variables)
                {
                    RuntimeValue value;
                    // Names the mapper never listed in OutArguments leave their variables
                    // unchanged.
                    if (custom.OutArguments.TryGetValue(variable.Key, out value))
                    {
                        executerContext.SetVariableValue(variable.Value, value);
                    }
                }
            }
            else
            {
                // Mirrors the input lookup in SetProperties but keeps only properties marked with
                // OutputAttribute. It reflects on the target itself, not on a template object.
                var propertiesByName = target.GetType().GetBaseTypes()
                    .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty), (t, p) => new { Type = t, Property = p })
                    .SelectMany(a => a.Property.GetCustomAttributes<ScriptAliasAttribute>(), (a, b) => new { Attribute = b, Type = a.Type, Property = a.Property })
                    .Where(a => Attribute.IsDefined(a.Property, typeof(OutputAttribute)))
                    .Select(a => new { Alias = a.Attribute.Alias, Property = a.Property })
                    .GroupBy(a => a.Alias, a => a.Property, OtterScriptSymbolComparer.Instance)
                    .ToDictionary(g => g.Key, g => g.First(), OtterScriptSymbolComparer.Instance);

                foreach (var variable in variables)
                {
                    var property = propertiesByName.GetValueOrDefault(variable.Key);
                    if (property == null)
                        continue;

                    // The conversion is driven by the receiving variable's type, not the
                    // property's; for example, a string[] property read into a scalar variable
                    // yields its first element.
                    var value = GetVariableValue(property.GetValue(target), property.PropertyType, variable.Value.Type);
                    executerContext.SetVariableValue(variable.Value, value);
                }
            }
        }

        /// <summary>
        /// Returns T from the first ITemplateContainer&lt;T&gt; interface reported for the type, or
        /// null when the type implements none.
        /// </summary>
        private static Type ExtractTemplateContainerType(Type type)
        {
            return type.GetInterfaces()
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ITemplateContainer<>))
                .Select(t => t.GetGenericArguments()[0])
                .FirstOrDefault();
        }
        /// <summary>
        /// Converts a property value to the shape of the receiving variable. Scalars use ToString,
        /// with null giving an empty string. Vectors convert each element as a scalar, and a
        /// non-sequence value becomes a one-element vector. Maps are supported only for IDictionary
        /// or Dictionary with string keys, each value converted as a scalar. Any other combination
        /// throws ArgumentException.
        /// </summary>
        private static RuntimeValue GetVariableValue(object data, Type type, RuntimeValueType variableType)
        {
            var enumerableType = GetEnumerableType(type);

            if (variableType == RuntimeValueType.Scalar)
            {
                if (enumerableType == null)
                {
                    return data != null ? data.ToString() : string.Empty;
                }
                else
                {
                    // For a sequence read into a scalar, only the first element is kept: {"a","b"}
                    // gives "a", and an empty sequence gives an empty string.
                    return ((IEnumerable)data).Cast<object>().DefaultIfEmpty(string.Empty).FirstOrDefault()?.ToString() ?? string.Empty;
                }
            }
            else if (variableType == RuntimeValueType.Vector)
            {
                if (enumerableType != null)
                {
                    return new RuntimeValue(Enumerable.Cast<object>((IEnumerable)data).Select(o => GetVariableValue(o, enumerableType, RuntimeValueType.Scalar)));
                }
                else
                {
                    return new RuntimeValue(new RuntimeValue[] { new RuntimeValue(data != null ? data.ToString() : string.Empty) });
                }
            }
            else if (variableType == RuntimeValueType.Map)
            {
                if (type.IsGenericType)
                {
                    var genericType = type.GetGenericTypeDefinition();
                    if (genericType == typeof(IDictionary<,>) || genericType == typeof(Dictionary<,>))
                    {
                        var generics = type.GetGenericArguments();
                        if (generics[0] == typeof(string))
                        {
                            var values = new Dictionary<string, RuntimeValue>();
                            // Entries are read through dynamic because the dictionary's value type
                            // is known only at run time.
                            foreach (dynamic entry in (IEnumerable)data)
                            {
                                string key = entry.Key;
                                object val = entry.Value;
                                values[key] = GetVariableValue(val, generics[1], RuntimeValueType.Scalar);
                            }

                            return new RuntimeValue(values);
                        }
                    }
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Evaluates one argument string, then assigns it after coercion to the property's type.
        /// </summary>
        private static void SetPropertyValue(object target, IVariableEvaluationContext variableContext, string propertyValue, PropertyInfo property)
        {
            RuntimeValue value;
            if (Attribute.IsDefined(property, typeof(DisableVariableExpansionAttribute)))
            {
                // Properties marked with DisableVariableExpansionAttribute receive the text
                // verbatim, so $ and similar characters are not treated as variable references.
                value = (RuntimeValue)propertyValue;
            }
            else
            {
                try
                {
                    value = ProcessedString.Parse(propertyValue).Evaluate(variableContext);
                }
                catch (FormatException ex)
                {
                    // The parse error is rethrown with a hint about escaping, keeping the original
                    // as the inner exception.
                    throw new FormatException(ex.Message + " Verify that there are no unescaped $, @, or % characters in the string; you can use the grave apostrophe (`) as an escape character (e.g. `$).", ex);
                }
            }

            var coerced = CoerceValue(value, property);
            property.SetValue(target, coerced);
        }

        /// <summary>
        /// Converts an evaluated value to the given type, defaulting to the property's declared
        /// type. The property also supplies the name for error messages and the TimeSpanUnit
        /// attribute; recursive calls for sequence elements pass the element type explicitly.
        /// </summary>
        internal static object CoerceValue(RuntimeValue value, PropertyInfo property, Type type = null)
        {
            type = type ?? property.PropertyType;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            // An empty value leaves a nullable property unset.
            if (underlying != type && value.AsString() == string.Empty)
                return null;

            if (IsDictionaryType(underlying))
            {
                // Dictionary properties accept only a map value; a scalar or vector throws.
                if (value.ValueType != RuntimeValueType.Map)
                    throw new Exception(string.Format("Invalid value for property {0}; expected map.", property.Name));

                return value.AsDictionary();
            }

            var elementType = GetEnumerableType(underlying);
            if (elementType != null)
            {
                var values = value.AsEnumerable();
                // A scalar given to a sequence property becomes a one-element array; a vector
                // becomes a List of the element type (an array for an array property). Each element
                // is coerced recursively with the element type.
                if (values == null)
                {
                    var array = Array.CreateInstance(elementType, 1);
                    // Example: "x" given to an IEnumerable<string> property becomes a string[]
                    // holding "x".
                    array.SetValue(CoerceValue(value, property, elementType), 0);
                    return array;
                }

                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var v in values)
                    list.Add(CoerceValue(v, property, elementType));

                var items = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(items, 0);
                return underlying.IsArray ? items : (object)list;
            }
            else if (underlying == typeof(string))
            {
                var str = value.AsString();
                if (str == null)
                    throw new Exception("bad value");

                return str;
            }
            else if (underlying == typeof(bool))
            {
                // A null from AsBoolean means the text was not a recognized boolean, which is
                // treated as an error.
                var boolVal = value.AsBoolean();
                if (boolVal == null)
                    throw new Exception("bad value");

                return boolVal;
            }
            else if (underlying == typeof(TimeSpan))
            {
                var str = value.AsString();
                if (str == null)
                    throw new Exception("bad value");

                // Numbers are parsed as doubles, so fractions are allowed: "1.5" with no
                // TimeSpanUnit attribute becomes 1.5 seconds, while the attribute, when present,
                // supplies its own unit.
                if (!double.TryParse(str, out double num))
                    throw new Exception("bad value");

                var unitAttr = property.GetCustomAttribute<TimeSpanUnitAttribute>();
                if (unitAttr != null)
                    return unitAttr.GetTimeSpan(num);
                else
                    return TimeSpan.FromSeconds(num);
            }
            else if (underlying.IsEnum)
            {
                // A flags enum given a vector combines its members with bitwise OR, so ["Read",
                // "Write"] becomes Read | Write; names are parsed ignoring case.
                if (Attribute.IsDefined(underlying, typeof(FlagsAttribute)) && value.ValueType == RuntimeValueType.Vector)
                {
                    var values = new List<object>();
                    foreach (var el in value.AsEnumerable())
                    {
                        var enumValue = Enum.Parse(underlying, el.AsString(), true);
                        values.Add(enumValue);
                    }

                    if (values.Count > 0)
                    {
                        dynamic flag = values[0];
                        foreach (var f in values.Skip(1))
                            flag |= (dynamic)f;

                        return flag;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // Names in any case, or numeric text.
                    return Enum.Parse(underlying, value.AsString(), true);
                }
            }
            else if (underlying == typeof(RuntimeValue))
            {
                // RuntimeValue properties receive the evaluated value as is, keeping its scalar,
                // vector or map shape.
                return value;
            }
            else
            {
                // Every remaining type is converted from the value's text; for example, "42" for
                // an int property gives 42, and text that does not convert makes
                // Convert.ChangeType throw.
                return Convert.ChangeType(value.AsString(), underlying);
            }
        }

        internal static Type GetEnumerableType(Type type)
        {
            // Example: int[] gives int, and a type that is neither an array nor generic gives
            // null.
            if (type.IsArray)
                return type.GetElementType();
            if (!type.IsGenericType)
                return null;

            // Besides arrays, only a property declared exactly as IEnumerable<T> is treated as a
            // sequence; List<T> is not.
            if (type.GetGenericTypeDefinition() != typeof(IEnumerable<>))
                return null;

            return type.GenericTypeArguments[0];
        }
        /// <summary>
        /// Recognizes properties declared as IDictionary&lt;,&gt; or IReadOnlyDictionary&lt;,&gt;;
        /// a property declared as the concrete Dictionary&lt;,&gt; class is not matched here.
        /// </summary>
        private static bool IsDictionaryType(Type type)
        {
            if (!type.IsGenericType)
                return false;

            var genericType = type.GetGenericTypeDefinition();
            return genericType == typeof(IReadOnlyDictionary<,>) || genericType == typeof(IDictionary<,>);
        }
    }
}
