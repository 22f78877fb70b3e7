namespace Privobex.BuildMaster.Extensibility.PromotionRequirements;

/// <summary>
/// Names a promotion requirement and describes it, as the requirement pickers list it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class PromotionRequirementsPropertiesAttribute : ExtensionPropertiesAttribute
{
    public PromotionRequirementsPropertiesAttribute(string name, string description)
        : base(name, description)
    {
    }
}
