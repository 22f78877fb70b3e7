namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListenerApplications, with the columns its readers use.
/// </summary>
public sealed partial class EventListenerApplications
{
    public int EventListener_Id { get; set; }
    public int Application_Id { get; set; }
}
