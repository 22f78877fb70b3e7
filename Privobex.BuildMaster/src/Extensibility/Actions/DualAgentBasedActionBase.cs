namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action that works with two servers' agents, a source and a target.
/// </summary>
public abstract class DualAgentBasedActionBase : ActionBase
{
}
