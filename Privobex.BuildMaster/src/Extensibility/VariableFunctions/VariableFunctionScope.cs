namespace Privobex.BuildMaster.Extensibility.VariableFunctions;

/// <summary>
/// Where in an action the variable functions are used: in any property of an action that runs on
/// an agent (or of no particular action), or only once the action has been initialized.
/// </summary>
public enum VariableFunctionScope
{
    AnyAction,
    AfterInitialization
}
