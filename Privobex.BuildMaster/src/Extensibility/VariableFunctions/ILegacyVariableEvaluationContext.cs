using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions;

/// <summary>
/// What the older model's variable functions and variables read while they are evaluated: the
/// context they run in, other functions (by name or by legacy alias), and variable values as text.
/// </summary>
public interface ILegacyVariableEvaluationContext
{
    IGenericBuildMasterContext GenericContext { get; }
    VariableFunction GetFunction(string functionName);
    VariableFunction GetFunctionByAlias(string legacyFunctionAlias);
    string GetVariableValue(string variableName);
}
