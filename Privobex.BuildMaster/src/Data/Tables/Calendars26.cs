namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars26, with the columns its readers use.
/// </summary>
public sealed partial class Calendars26
{
}
