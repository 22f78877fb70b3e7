using Privobex.BuildMaster.Extensibility.Scripting;

namespace Privobex.BuildMaster.Extensibility.ScriptTypes;

/// <summary>
/// Shell scripts (code "sh") in the legacy script library.
/// </summary>
[ScriptTypeProperties("Shell Script", "A shell script run by the server's shell.", "sh")]
public sealed class ShellScriptType : ScriptTypeBase
{
}
