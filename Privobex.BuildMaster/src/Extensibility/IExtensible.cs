namespace Privobex.BuildMaster.Extensibility;

/// <summary>
/// Marks the components of the older extensibility model (actions, providers, recipes, variables,
/// predicates, agents, ...): the types the extensions manager and the extension editors take.
/// </summary>
public interface IExtensible
{
}
