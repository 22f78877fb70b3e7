// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.PromotionRequirements;

/// <summary>A requirement's state with the reason shown to users.</summary>
public sealed class PromotionRequirementStatus
{
    public PromotionRequirementStatus(PromotionRequirementState state, RichDescription description)
    {
        this.State = state;
        this.Description = description ?? new RichDescription(state.ToString());
    }

    public PromotionRequirementStatus(PromotionRequirementState state, string description)
        : this(state, description is null ? null! : new RichDescription(description))
    {
    }

    public PromotionRequirementState State { get; }
    public RichDescription Description { get; }
    /// <summary>Whether the requirement lets the build through.</summary>
    public bool IsMet => this.State is PromotionRequirementState.Passing or PromotionRequirementState.Passed or PromotionRequirementState.Met
        or PromotionRequirementState.Satisfied or PromotionRequirementState.Compliant or PromotionRequirementState.NotApplicable;

    public override string ToString() => this.State + ": " + this.Description;
}
