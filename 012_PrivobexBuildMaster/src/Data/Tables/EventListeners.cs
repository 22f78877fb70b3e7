using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListeners, with the columns its readers use.
/// </summary>
public sealed partial class EventListeners
{
    public YNIndicator Active_Indicator { get; set; }
    public string EventListener_Configuration { get; set; }
}
