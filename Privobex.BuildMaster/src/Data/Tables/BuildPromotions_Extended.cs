using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildPromotions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildPromotions_Extended
{
    public string Application_Name { get; set; }
    public string Build_Number { get; set; }
    public string Comments_Text { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public YNIndicator Forced_Indicator { get; set; }
    public string PipelineStage_Name { get; set; }
    public string Pipeline_Name { get; set; }
    public string PromotedBy_Name { get; set; }
    public DateTime Promoted_Date { get; set; }
    public string PromotionStatus_Name { get; set; }
    public int Promotion_Id { get; set; }
    public string Release_Number { get; set; }
    public string StatusOverriddenBy_User_Name { get; set; }
    public string StatusOverriddenReason_Text { get; set; }
    public DateTime? StatusOverridden_Date { get; set; }
}
