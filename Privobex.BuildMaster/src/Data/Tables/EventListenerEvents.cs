namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListenerEvents, with the columns its readers use.
/// </summary>
public sealed partial class EventListenerEvents
{
    public int EventListener_Id { get; set; }
    public string Event_Code { get; set; }
}
