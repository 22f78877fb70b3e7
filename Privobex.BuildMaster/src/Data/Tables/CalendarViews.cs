namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of CalendarViews, with the columns its readers use.
/// </summary>
public sealed partial class CalendarViews
{
    public int CalendarView_Id { get; set; }
    public int Calendar_Id { get; set; }
    public string CalendarView_Configuration { get; set; }
}
