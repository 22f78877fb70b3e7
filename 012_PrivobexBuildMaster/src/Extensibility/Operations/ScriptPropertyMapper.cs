using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Mapping;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations;

/// <summary>
/// Sets an operation's [ScriptAlias] properties from a plan statement's arguments (the positional one goes to
/// its [DefaultProperty]), and reads the properties its out arguments name back into the plan's variables.
/// </summary>
public static class ScriptPropertyMapper
{
    public static async Task SetPropertiesAsync(object target, ActionStatement action, IVariableEvaluationContext context)
    {
        if (target is ICustomArgumentMapper custom)
        {
            if (action.PositionalArguments.Count > 0)
                custom.DefaultArgument = await EvaluateAsync(action.PositionalArguments[0], null, context).ConfigureAwait(false);
            var named = new Dictionary<string, RuntimeValue>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in action.Arguments)
                named[arg.Key] = await EvaluateAsync(arg.Value, null, context).ConfigureAwait(false);
            custom.NamedArguments = named;
            custom.OutArguments = action.OutArguments.Keys.ToDictionary(k => k, k => new RuntimeValue(string.Empty), StringComparer.OrdinalIgnoreCase);
            return;
        }

        var values = new Dictionary<string, RuntimeValue>(OtterScriptSymbolComparer.Instance);
        var properties = GetAliasedProperties(target.GetType());

        var defaultName = target.GetType().GetCustomAttribute<DefaultPropertyAttribute>()?.Name;
        if (action.PositionalArguments.Count > 0 && defaultName != null)
        {
            var alias = target.GetType().GetProperty(defaultName)?.GetCustomAttributes<ScriptAliasAttribute>().FirstOrDefault()?.Alias ?? defaultName;
            values[alias] = await EvaluateAsync(action.PositionalArguments[0], Find(properties, alias), context).ConfigureAwait(false);
        }

        foreach (var arg in action.Arguments)
            values[arg.Key] = await EvaluateAsync(arg.Value, Find(properties, arg.Key), context).ConfigureAwait(false);

        SetValues(target, values, properties);
    }

    public static Task SetNamedPropertiesAsync(object target, IDictionary<string, RuntimeValue> arguments, IOperationExecutionContext context)
    {
        SetValues(target, arguments, GetAliasedProperties(target.GetType()));
        return Task.CompletedTask;
    }

    /// <summary>Assigns each out argument's variable from the property with the argument's alias.</summary>
    public static void ReadOutputs(object target, ActionStatement action, IExecuterContext context)
    {
        if (target is ICustomArgumentMapper custom)
        {
            foreach (var output in action.OutArguments)
            {
                if (custom.OutArguments != null && custom.OutArguments.TryGetValue(output.Key, out var value))
                    context.SetVariableValue(output.Value, value);
            }
            return;
        }

        var properties = GetAliasedProperties(target.GetType());
        foreach (var output in action.OutArguments)
        {
            var property = Find(properties, output.Key) ?? throw new ExecutionFailureException($"The operation has no property named \"{output.Key}\".");
            context.SetVariableValue(output.Value, ToRuntimeValue(property.GetValue(target)));
        }
    }

    private static async ValueTask<RuntimeValue> EvaluateAsync(string text, PropertyInfo property, IVariableEvaluationContext context)
    {
        if (property != null && property.IsDefined(typeof(DisableVariableExpansionAttribute)))
            return new RuntimeValue(text);
        return await ProcessedString.Parse(text).EvaluateValueAsync(context).ConfigureAwait(false);
    }

    private static void SetValues(object target, IEnumerable<KeyValuePair<string, RuntimeValue>> values, Dictionary<string, PropertyInfo> properties)
    {
        foreach (var value in values)
        {
            // Arguments the operation does not declare are ignored, as the plan editor allows them.
            // [Output] properties are set by the operation, never by the plan.
            if (properties.TryGetValue(value.Key, out var property) && property.CanWrite && !property.IsDefined(typeof(OutputAttribute)))
                property.SetValue(target, ConvertTo(value.Value, property.PropertyType, value.Key));
        }
    }

    private static PropertyInfo Find(Dictionary<string, PropertyInfo> properties, string alias) => properties.TryGetValue(alias, out var p) ? p : null;

    private static Dictionary<string, PropertyInfo> GetAliasedProperties(Type type)
    {
        var result = new Dictionary<string, PropertyInfo>(OtterScriptSymbolComparer.Instance);
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            foreach (var alias in property.GetCustomAttributes<ScriptAliasAttribute>())
            {
                if (!result.ContainsKey(alias.Alias))
                    result[alias.Alias] = property;
            }
        }
        return result;
    }

    private static object ConvertTo(RuntimeValue value, Type type, string name)
    {
        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
            return value.ValueType == RuntimeValueType.Scalar && string.IsNullOrEmpty(value.AsString()) ? null : ConvertTo(value, underlying, name);

        if (type == typeof(RuntimeValue) || type == typeof(object))
            return value;
        if (type == typeof(string))
            return value.ValueType == RuntimeValueType.Scalar ? value.AsString() : value.ToString();

        if (value.ValueType == RuntimeValueType.Scalar)
        {
            var text = value.AsString();
            try
            {
                if (type == typeof(bool))
                    return value.AsBoolean() ?? throw new FormatException();
                if (type.IsEnum)
                    return Enum.Parse(type, text, true);
                if (type == typeof(TimeSpan))
                    return TimeSpan.FromSeconds(double.Parse(text, CultureInfo.InvariantCulture));
                if (type.IsPrimitive || type == typeof(decimal))
                    return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException)
            {
                throw new ExecutionFailureException($"\"{text}\" is not a valid value for {name}.");
            }
        }

        if (value.ValueType == RuntimeValueType.Map && type.IsAssignableFrom(typeof(Dictionary<string, RuntimeValue>)))
            return new Dictionary<string, RuntimeValue>(value.AsDictionary().ToDictionary(p => p.Key, p => p.Value), StringComparer.OrdinalIgnoreCase);
        if (value.ValueType == RuntimeValueType.Map && type.IsAssignableFrom(typeof(Dictionary<string, string>)))
            return value.AsDictionary().ToDictionary(p => p.Key, p => p.Value.ToString(), StringComparer.OrdinalIgnoreCase);

        if (typeof(IEnumerable).IsAssignableFrom(type))
        {
            var items = value.ValueType == RuntimeValueType.Vector ? value.AsEnumerable().ToList() : [value];
            if (type.IsAssignableFrom(typeof(List<RuntimeValue>)))
                return items;
            if (type.IsAssignableFrom(typeof(string[])))
                return items.Select(i => i.ToString()).ToArray();
        }

        throw new ExecutionFailureException($"A {value.ValueType.ToString().ToLowerInvariant()} value cannot be given to {name}.");
    }

    private static RuntimeValue ToRuntimeValue(object value) => value switch
    {
        null => new RuntimeValue(string.Empty),
        RuntimeValue v => v,
        string s => new RuntimeValue(s),
        bool b => new RuntimeValue(b),
        IDictionary<string, RuntimeValue> map => new RuntimeValue(map),
        IEnumerable<RuntimeValue> list => new RuntimeValue(list),
        IEnumerable<string> list => new RuntimeValue(list.Select(i => new RuntimeValue(i))),
        IFormattable f => new RuntimeValue(f.ToString(null, CultureInfo.InvariantCulture)),
        _ => new RuntimeValue(value.ToString())
    };
}
