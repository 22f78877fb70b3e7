namespace Privobex.BuildMaster.Extensibility.PromotionRequirements;

/// <summary>
/// The state a promotion requirement keeps for one build and environment, edited on the promotion
/// page and stored as persisted-object XML.
/// </summary>
public abstract class PromotionRequirementStateBase : IExtensible
{
}
