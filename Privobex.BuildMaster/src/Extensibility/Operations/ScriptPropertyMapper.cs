using System.Reflection;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations;

/// <summary>
/// Sets an operation's properties from Invoke-Operation's arguments through the plan executer's mapper
/// (<see cref="PlanExecuter.ScriptPropertyMapper"/>): the defaults first, then each argument on the property of its alias.
/// </summary>
public static class ScriptPropertyMapper
{
    public static Task SetNamedPropertiesAsync(object target, IDictionary<string, RuntimeValue> arguments, IOperationExecutionContext context)
    {
        PlanExecuter.ScriptPropertyMapper.SetProperties(target, new ActionStatement("Invoke-Operation"), (IVariableEvaluationContext)context);
        foreach (var argument in arguments)
        {
            var property = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => !p.IsDefined(typeof(OutputAttribute)) && p.GetCustomAttributes<ScriptAliasAttribute>().Any(a => OtterScriptSymbolComparer.Instance.Equals(a.Alias, argument.Key)));
            property?.SetValue(target, PlanExecuter.ScriptPropertyMapper.CoerceValue(argument.Value, property));
        }
        return Task.CompletedTask;
    }
}
