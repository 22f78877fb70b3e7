using Privobex.BuildMaster.Extensibility.Actions.Scripting;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.Extensibility;

namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// The installed actions that run a library script (those derived from
/// <see cref="ExecuteScriptActionBase{TScriptType}"/>), each with the code of its script type.
/// </summary>
public static class ScriptActions
{
    public static IEnumerable<ScriptAction> GetAllScriptActions()
    {
        foreach (var action in ExtensionsManager.GetComponentsByBaseClass<ActionBase>())
        {
            if (action.ComponentType == null)
                continue;

            var baseType = action.ComponentType.GetBaseTypes()
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ExecuteScriptActionBase<>));
            if (baseType != null)
                yield return new ScriptAction(action, ScriptTypeBase.GetScriptTypeCode(baseType.GetGenericArguments()[0]));
        }
    }

    /// <summary>A script action and the code of the script type it runs.</summary>
    public sealed class ScriptAction
    {
        public ScriptAction(ExtensionComponent action, string scriptTypeCode)
        {
            this.Action = action;
            this.ScriptTypeCode = scriptTypeCode;
        }

        public ExtensionComponent Action { get; }
        public string ScriptTypeCode { get; }
    }
}
