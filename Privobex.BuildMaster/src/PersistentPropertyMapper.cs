/*
 * Replaces variable references in an object's persistent string properties by evaluating each
 * value as a processed string against the given context and writing the result back.
 */
using System;
using System.Threading.Tasks;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Serialization;

namespace Privobex.BuildMaster;

public static class PersistentPropertyMapper
{
    public static async Task SetPropertiesAsync(object target, IVariableEvaluationContext context)
    {
        ArgumentNullException.ThrowIfNull(target);
        // Null values and properties of any type other than string or string array are left
        // untouched.
        foreach (var prop in Persistence.GetPersistentProperties(target.GetType(), false))
        {
            var val = prop.GetValue(target);
            if (val == null)
                continue;

            if (val is string value)
            {
                var newValue = await ReplaceVariablesAsync(context, value);
                prop.SetValue(target, newValue);
            }
            else if (val is string[] values)
            {
                // Elements are replaced one at a time in the existing array, so the array read
                // from the property is itself changed before SetValue writes it back.
                for (var i = 0; i < values.Length; i++)
                {
                    var item = values[i];
                    var newValue = await ReplaceVariablesAsync(context, item);
                    values[i] = newValue;
                }

                prop.SetValue(target, values);
            }
        }
    }

    private static async ValueTask<string> ReplaceVariablesAsync(IVariableEvaluationContext context, string value)
    {
        var replacedValue = await ProcessedString.Parse(value).EvaluateValueAsync(context);
        return replacedValue.AsString();
    }
}
