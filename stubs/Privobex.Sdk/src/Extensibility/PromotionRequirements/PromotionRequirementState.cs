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
    NotMet,
    Unsatisfied,
    Noncompliant,
    Failed,
    Error,
    Fatal,
    NotApplicable
}
