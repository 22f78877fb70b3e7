using Privobex.BuildMaster.Extensibility.Scripting;

namespace Privobex.BuildMaster.Extensibility.ScriptTypes;

/// <summary>
/// Shell scripts (code "sh") in the legacy script library.
/// </summary>
public sealed class ShellScriptType : ScriptTypeBase
{
}
