namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ResourceMonitorStates, with the columns its readers use.
/// </summary>
public sealed partial class ResourceMonitorStates
{
    public string ResourceMonitorState_Configuration { get; set; }
    public int? ResourceMonitor_Id { get; set; }
    public string Scope_Name { get; set; }
}
