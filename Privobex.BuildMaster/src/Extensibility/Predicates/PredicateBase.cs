namespace Privobex.BuildMaster.Extensibility.Predicates;

/// <summary>
/// A condition of a legacy plan's action group: its settings are persistent properties, stored as
/// persisted-object XML.
/// </summary>
public abstract class PredicateBase : IExtensible
{
}
