namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ChangeControlPerformances_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ChangeControlPerformances_Extended
{
    public int ChangeControlPerformance_Id { get; set; }
    public int ChangeControl_Id { get; set; }
    public int Application_Id { get; set; }
    public string ChangeControl_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public string PerformedBy_User_Name { get; set; }
    public DateTime Performed_Date { get; set; }
    public string Notes_Text { get; set; }
}
