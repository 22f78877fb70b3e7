using Privobex.BuildMaster.Extensibility.Scripting;

namespace Privobex.BuildMaster.Extensibility.Actions.Scripting;

/// <summary>
/// An action that runs a script of the legacy script library of type <typeparamref name="TScriptType"/>;
/// the plan editors offer one "add script" entry for each such action.
/// </summary>
public abstract class ExecuteScriptActionBase<TScriptType> : ActionBase where TScriptType : ScriptTypeBase
{
}
