namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PromotionRequirementStatuses, with the columns its readers use.
/// </summary>
public sealed partial class PromotionRequirementStatuses
{
    public string PromotionRequirementStatus_Code { get; set; }
    public string PromotionRequirementStatus_Text { get; set; }
    public string PromotionRequirementState_Configuration { get; set; }
}
