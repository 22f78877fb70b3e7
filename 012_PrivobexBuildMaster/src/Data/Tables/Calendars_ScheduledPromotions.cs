namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars_ScheduledPromotions, with the columns its readers use.
/// </summary>
public sealed partial class Calendars_ScheduledPromotions
{
}
