/*
 * Event data naming a database change script by its id and name.
 */
namespace Privobex.BuildMaster.DatabaseConnections;

public sealed class ChangeScriptEventArgs(int scriptId, string scriptName) : EventArgs
{
    public int ScriptId { get; } = scriptId;
    public string ScriptName { get; } = scriptName;
}
