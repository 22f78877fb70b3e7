namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventOccurences_Extended, with the columns its readers use.
/// </summary>
public sealed partial class EventOccurences_Extended
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int EventOccurence_Id { get; set; }
    public string Event_Code { get; set; }
    public string Event_Description { get; set; }
    public DateTime? Occurence_Date { get; set; }
    public string User_Name { get; set; }
}
