using Privobex.Extensibility.PromotionRequirements;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements;

/// <summary>
/// The older promotion requirement: a condition of a workflow step, stored as persisted-object XML, that
/// the promotion page checks for a build before it is promoted to the step's environment.
/// </summary>
public abstract class PromotionRequirementBase : IExtensible
{
    /// <summary>Whether the requirement applies to the promotion at all (by default it does).</summary>
    public virtual bool IsRequired(PromotionContext context) => true;

    public abstract bool IsMet(PromotionContext context);

    /// <summary>The requirement as the promotion page lists it for the promotion.</summary>
    public virtual string ToString(PromotionContext context) => this.ToString();
}
