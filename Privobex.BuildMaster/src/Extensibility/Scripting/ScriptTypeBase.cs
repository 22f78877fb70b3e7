namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// A script type of the legacy script library (shell, PowerShell, ...): the kind of script a
/// library entry holds.
/// </summary>
public abstract class ScriptTypeBase : IExtensible
{
    /// <summary>
    /// The code the script library stores for a script type: "sh" for shell scripts, "powershell"
    /// for any other.
    /// </summary>
    public static string GetScriptTypeCode(Type scriptType)
    {
        if (scriptType == null)
            throw new ArgumentNullException(nameof(scriptType));

        return scriptType == typeof(ScriptTypes.ShellScriptType) ? "sh" : "powershell";
    }
}
