using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ResourceMonitors_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ResourceMonitors_Extended
{
    public int? Application_Id { get; set; }
    public YNIndicator Inactive_Indicator { get; set; }
    public string ResourceMonitor_Configuration { get; set; }
    public int ResourceMonitor_Id { get; set; }
    public int? SecureResource_Id { get; set; }
    public string SecureResource_Name { get; set; }
    public string Trigger_Configuration { get; set; }
}
