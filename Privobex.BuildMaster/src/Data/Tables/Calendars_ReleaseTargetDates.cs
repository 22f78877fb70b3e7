namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars_ReleaseTargetDates, with the columns its readers use.
/// </summary>
public sealed partial class Calendars_ReleaseTargetDates
{
    public string Application_Name { get; set; }
    public DateTime? End_Date { get; set; }
    public string Release_Number { get; set; }
    public DateTime? Start_Date { get; set; }
    public string Target_Name { get; set; }
}
