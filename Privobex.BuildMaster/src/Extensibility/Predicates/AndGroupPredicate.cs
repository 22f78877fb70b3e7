namespace Privobex.BuildMaster.Extensibility.Predicates;

/// <summary>
/// A group whose predicates must all hold; the root of an action group's predicates.
/// </summary>
public sealed class AndGroupPredicate : GroupPredicateBase
{
    public override string ToString(bool includePredicates)
        => includePredicates && this.Predicates?.Length > 0 ? string.Join(" and ", this.Predicates.Select(p => p.ToString())) : "All of the following:";

    public override string ToString() => this.ToString(true);
}
