namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListenerExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class EventListenerExecutions_Extended
{
    public int? Application_Id { get; set; }
    public int? Release_Id { get; set; }
    public int? Build_Id { get; set; }
}
