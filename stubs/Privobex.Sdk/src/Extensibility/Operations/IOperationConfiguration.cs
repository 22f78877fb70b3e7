// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Operations;

/// <summary>The configuration of one operation statement in a plan.</summary>
public interface IOperationConfiguration : IComponentConfiguration
{
}
