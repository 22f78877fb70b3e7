namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildPromotionRequirements_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildPromotionRequirements_Extended
{
    public int? Environment_Id { get; set; }
    public string Principal_Name { get; set; }
    public int? RequiredInGroup_Count { get; set; }
    public string RequirementType_Code { get; set; }
    public string Requirement_Description { get; set; }
    public int Requirement_Id { get; set; }
    public int? Workflow_Id { get; set; }
}
