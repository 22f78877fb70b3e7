using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Predicates;

/// <summary>
/// A predicate made of other predicates; the pickers of single predicates leave these out.
/// </summary>
public abstract class GroupPredicateBase : PredicateBase
{
    [Persistent]
    public PredicateBase[] Predicates { get; set; }
}
