namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventOccurenceDetails, with the columns its readers use.
/// </summary>
public sealed partial class EventOccurenceDetails
{
    public string Detail_Name { get; set; }
    public string Detail_Value { get; set; }
}
