namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars_ScheduledPromotions, with the columns its readers use.
/// </summary>
public sealed partial class Calendars_ScheduledPromotions
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string Build_Number { get; set; }
    public string PipelineStage_Name { get; set; }
    public string Pipeline_Name { get; set; }
    public DateTime PromoteOn_Date { get; set; }
    public string Release_Number { get; set; }
}
