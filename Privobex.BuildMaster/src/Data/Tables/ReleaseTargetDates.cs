namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ReleaseTargetDates, with the columns its readers use.
/// </summary>
public sealed partial class ReleaseTargetDates
{
    public DateTime? End_Date { get; set; }
    public int ReleaseTargetDate_Id { get; set; }
    public int Release_Id { get; set; }
    public DateTime? Start_Date { get; set; }
    public string Target_Name { get; set; }
}
