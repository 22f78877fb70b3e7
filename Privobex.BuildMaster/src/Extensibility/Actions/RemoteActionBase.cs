namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action that runs on a server's agent rather than on the BuildMaster server itself.
/// </summary>
public abstract class RemoteActionBase : ActionBase
{
}
