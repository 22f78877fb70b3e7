using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListeners, with the columns its readers use.
/// </summary>
public sealed partial class EventListeners
{
    public int EventListener_Id { get; set; }
    public string Owner_User_Name { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public string EventListener_Configuration { get; set; }
}
