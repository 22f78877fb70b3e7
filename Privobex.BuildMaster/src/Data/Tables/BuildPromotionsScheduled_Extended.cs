namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildPromotionsScheduled_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildPromotionsScheduled_Extended
{
    public int Build_Id { get; set; }
    public string Build_Number { get; set; }
    public string Comments_Text { get; set; }
    public string PipelineStage_Name { get; set; }
    public DateTime? PromoteOn_Date { get; set; }
}
