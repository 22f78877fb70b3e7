// Replacement for the maker's SDK library: only the members this product calls.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// Base of every $Function(...) in plans. The arguments are bound by position to the properties marked
/// [VariableFunctionParameter(index)] (<see cref="Initialize"/>), then <see cref="Evaluate"/> runs.
/// </summary>
public abstract class VariableFunction
{
    protected VariableFunction()
    {
    }

    public abstract RuntimeValue Evaluate(IVariableFunctionContext context);

    /// <summary>Evaluates without blocking when the function supports it.</summary>
    public ValueTask<RuntimeValue> EvaluateAsync(IVariableFunctionContext context)
    {
        if (this is IAsyncVariableFunction async)
            return async.EvaluateAsync(context);
        return new ValueTask<RuntimeValue>(this.Evaluate(context));
    }

    /// <summary>Binds the arguments by position, in the order of the parameters' indexes (most count from 0, some from 1); a missing required one throws <see cref="VariableFunctionArgumentMissingException"/>.</summary>
    public void Initialize(IList<RuntimeValue> arguments)
    {
        arguments ??= [];
        var parameters = GetParameters(this.GetType());
        if (arguments.Count > parameters.Count)
            throw new VariableFunctionException("Too many arguments: " + this.GetType().Name + " takes at most " + parameters.Count + ".");

        for (int i = 0; i < parameters.Count; i++)
        {
            var p = parameters[i];
            if (i >= arguments.Count)
            {
                if (!p.Attribute.Optional)
                    throw new VariableFunctionArgumentMissingException(p.Property.Name);
                continue;
            }
            p.Property.SetValue(this, ConvertArgument(arguments[i], p.Property));
        }
    }

    internal static List<(PropertyInfo Property, VariableFunctionParameterAttribute Attribute)> GetParameters(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (Property: p, Attribute: p.GetCustomAttribute<VariableFunctionParameterAttribute>()))
            .Where(p => p.Attribute != null && p.Property.CanWrite)
            .OrderBy(p => p.Attribute.Index)
            .ToList();
    }

    private static object ConvertArgument(RuntimeValue value, PropertyInfo property)
    {
        var type = property.PropertyType;
        if (type == typeof(RuntimeValue) || type == typeof(RuntimeValue?))
            return value;

        if (value.ValueType == RuntimeValueType.Vector)
        {
            if (type.IsAssignableFrom(typeof(IEnumerable<RuntimeValue>)) || type == typeof(IEnumerable<RuntimeValue>))
                return value.AsEnumerable().ToList();
            if (type.IsAssignableFrom(typeof(List<string>)))
                return value.AsEnumerable().Select(v => v.AsString()).ToList();
            if (type == typeof(string[]))
                return value.AsEnumerable().Select(v => v.AsString()).ToArray();
        }
        if (value.ValueType == RuntimeValueType.Map)
        {
            if (type.IsAssignableFrom(typeof(Dictionary<string, RuntimeValue>)))
                return value.AsDictionary().ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
        }

        var text = value.AsString() ?? value.ToString();
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (target == typeof(string))
            return text;
        if (string.IsNullOrEmpty(text))
        {
            if (type != target || !type.IsValueType)
                return null;
            throw new VariableFunctionArgumentException("A value is required.", property.Name);
        }
        try
        {
            if (target == typeof(bool))
                return value.AsBoolean() ?? throw new FormatException();
            if (target.IsEnum)
                return Enum.Parse(target, text, true);
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            throw new VariableFunctionArgumentException("Invalid value \"" + text + "\" for " + property.Name + ".", property.Name);
        }
    }
}
