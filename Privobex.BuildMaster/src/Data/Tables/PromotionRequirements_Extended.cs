namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PromotionRequirements_Extended, with the columns its readers use.
/// </summary>
public sealed partial class PromotionRequirements_Extended
{
    public int Workflow_Id { get; set; }
    public int Environment_Id { get; set; }
    public int PromotionRequirement_Sequence { get; set; }
    public string PromotionRequirement_Name { get; set; }
    public string PromotionRequirement_Description { get; set; }
    public string PromotionRequirement_Configuration { get; set; }
}
