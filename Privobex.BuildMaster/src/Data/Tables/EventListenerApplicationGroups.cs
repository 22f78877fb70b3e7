namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListenerApplicationGroups, with the columns its readers use.
/// </summary>
public sealed partial class EventListenerApplicationGroups
{
    public int EventListener_Id { get; set; }
    public int ApplicationGroup_Id { get; set; }
}
