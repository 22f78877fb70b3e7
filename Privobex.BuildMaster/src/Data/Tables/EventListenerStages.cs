namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListenerStages, with the columns its readers use.
/// </summary>
public sealed partial class EventListenerStages
{
    public int EventListener_Id { get; set; }
    public string PipelineStage_Name { get; set; }
}
