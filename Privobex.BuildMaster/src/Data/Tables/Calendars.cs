namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Calendars, with the columns its readers use.
/// </summary>
public sealed partial class Calendars
{
    public int Calendar_Id { get; set; }
    public string Calendar_Name { get; set; }
    public string CalendarType_Code { get; set; }
    public string Principal_Name { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
}
