namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Dashboards
{
    public int Dashboard_Id { get; set; }
    public int? Application_Id { get; set; }
    public string DashboardScope_Code { get; set; }
}
