namespace Privobex.BuildMaster.Extensibility.Scripting;

/// <summary>
/// A script type of the legacy script library (shell, PowerShell, ...): the kind of script a
/// library entry holds.
/// </summary>
public abstract class ScriptTypeBase : IExtensible
{
}
