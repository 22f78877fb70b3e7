using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// Where an older promotion requirement stands for a build and environment
    /// (PromotionRequirementStatuses.PromotionRequirementStatus_Code).
    /// </summary>
    [DbDataDomain]
    public static class PromotionRequirementStatus
    {
        public const string NotMet = "N";
        public const string InProgress = "I";
        public const string Met = "M";
    }
}
