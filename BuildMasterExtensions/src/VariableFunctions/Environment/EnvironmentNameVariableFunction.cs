/*
 * Looks up the name of the environment in context by its environment id. With no environment id,
 * it returns an empty string.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Environment;

[ScriptAlias("EnvironmentName")]
[Description("name of the environment in context")]
[Privobex.Documentation.Tag("environments")]
public sealed class EnvironmentNameVariableFunction : ScalarVariableFunction
{
    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        if (context.EnvironmentId != null)
        {
            // Only the first extended row is used. If the lookup has no extended rows,
            // FirstOrDefault gives null, and the result is null rather than an empty string.
            return DB.Environments_GetEnvironment((int)context.EnvironmentId).Environments_Extended.FirstOrDefault()?.Environment_Name;
        }
        return string.Empty;
    }
}
