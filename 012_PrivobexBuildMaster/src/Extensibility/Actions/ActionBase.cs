namespace Privobex.BuildMaster.Extensibility.Actions;

/// <summary>
/// An action of a legacy plan: its settings are its persistent properties, stored with the plan as
/// persisted-object XML, and its text is what the plan shows.
/// </summary>
public abstract class ActionBase : IExtensible
{
}
