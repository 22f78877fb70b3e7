using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EventListeners_Extended, with the columns its readers use.
/// </summary>
public sealed partial class EventListeners_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? BuildStep_Workflow_Id { get; set; }
    public string EventListener_Configuration { get; set; }
    public string EventListener_Description { get; set; }
    public int EventListener_Id { get; set; }
    public string Owner_User_Name { get; set; }
    public int? WorkflowStep_Environment_Id { get; set; }
}
