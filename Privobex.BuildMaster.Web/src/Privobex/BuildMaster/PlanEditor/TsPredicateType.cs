/*
 * String constants naming six predicate kinds: And, Or, Not, Equality, Inequality and True. Being
 * const, they are compiled into each caller.
 */
namespace Privobex.BuildMaster.PlanEditor
{
    public static class TsPredicateType
    {
        public const string AndPredicate = "AndPredicate";
        public const string EqualityPredicate = "EqualityPredicate";
        public const string InequalityPredicate = "InequalityPredicate";
        public const string NotPredicate = "NotPredicate";
        public const string OrPredicate = "OrPredicate";
        public const string TruePredicate = "TruePredicate";
    }
}
