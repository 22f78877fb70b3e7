namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older spelling of the latest events: runs Events_GetEventOccurrences through <see cref="DB.Events_GetEventOccurrences"/>.
/// </summary>
public sealed class Events_GetEventOccurences(int? Application_Id, int? Event_Count)
{
    public IList<Tables.EventOccurences_Extended> Execute() => DB.Events_GetEventOccurrences(Application_Id, Event_Count);
}
