namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// An agent type of the older model: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class AgentBase : IExtensible
{
}
