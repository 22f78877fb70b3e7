using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Predicates;

/// <summary>
/// A predicate made of other predicates; the pickers of single predicates leave these out.
/// </summary>
public abstract class GroupPredicateBase : PredicateBase
{
    [Persistent]
    public PredicateBase[] Predicates { get; set; }

    /// <summary>The group's description, followed (with includePredicates) by its predicates'.</summary>
    public abstract string ToString(bool includePredicates);
}
