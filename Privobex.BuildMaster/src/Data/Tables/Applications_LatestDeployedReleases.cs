namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Applications_LatestDeployedReleases, with the columns its readers use.
/// </summary>
public sealed partial class Applications_LatestDeployedReleases
{
    public int? ApplicationGroup_Id { get; set; }
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public int? Release_Id { get; set; }
    public string Release_Number { get; set; }
    public string Release_Name { get; set; }
    public int? Build_Id { get; set; }
    public string Build_Number { get; set; }
    public int? Execution_Id { get; set; }
    public DateTime? ExecutionStart_Date { get; set; }
    public string ExecutionStatus_Name { get; set; }
}
