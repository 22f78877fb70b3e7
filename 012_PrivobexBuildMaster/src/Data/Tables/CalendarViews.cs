namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of CalendarViews, with the columns its readers use.
/// </summary>
public sealed partial class CalendarViews
{
}
