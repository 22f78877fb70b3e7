using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements;

/// <summary>
/// An older promotion requirement that keeps a state for each build and environment, which users edit on
/// the promotion page until the requirement is met.
/// </summary>
public interface IPromotionRequirementStateManager
{
    /// <summary>The state a promotion starts with before anyone has saved one.</summary>
    PromotionRequirementStateBase GetInitialState(PromotionContext context);

    /// <summary>Gives the requirement the state saved for the promotion it is checked for.</summary>
    void SetState(PromotionRequirementStateBase state);
}
