namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars_ReleaseTargetDates, with the columns its readers use.
/// </summary>
public sealed partial class Calendars_ReleaseTargetDates
{
}
