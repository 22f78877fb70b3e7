// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.PromotionRequirements;

/// <summary>Where a promotion requirement stands for a build.</summary>
public enum PromotionRequirementState
{
    Pending,
    Waiting,
    Passing,
    Passed,
    Met,
    Satisfied,
    Compliant,
    Unsatisfied,
    NotMet = Unsatisfied, // one state: the build page shows an unmet automated check Unsatisfied, the approval status fails on NotMet
    Noncompliant,
    Failed,
    Error,
    Fatal,
    NotApplicable
}
