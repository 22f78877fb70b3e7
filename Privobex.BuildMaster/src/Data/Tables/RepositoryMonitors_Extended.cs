using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RepositoryMonitors_Extended, with the columns its readers use.
/// </summary>
public sealed partial class RepositoryMonitors_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? ApplicationGroup_Id { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string BranchFilter_Text { get; set; }
    public string CronExpression_Text { get; set; }
    public int? ExecuteOn_Server_Id { get; set; }
    public DateTime? LastRun_Date { get; set; }
    public string Plan_Name { get; set; }
    public string RepositoryMonitor_Configuration { get; set; }
    public int RepositoryMonitor_Id { get; set; }
    public string RepositoryMonitor_Name { get; set; }
}
