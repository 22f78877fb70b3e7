using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Webhooks_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Webhooks_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public YNIndicator CreateVariables_Indicator { get; set; }
    public DateTime? LastRun_Date { get; set; }
    public string Plan_Name { get; set; }
    public string Webhook_Configuration { get; set; }
    public int Webhook_Id { get; set; }
    public string Webhook_Name { get; set; }
}
