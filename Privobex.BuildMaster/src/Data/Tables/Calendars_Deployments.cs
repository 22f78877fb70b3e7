namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars_Deployments, with the columns its readers use.
/// </summary>
public sealed partial class Calendars_Deployments
{
    public string Application_Name { get; set; }
    public string Build_Number { get; set; }
    public DateTime ExecutionStart_Date { get; set; }
    public string PipelineStage_Name { get; set; }
    public string Release_Number { get; set; }
}
