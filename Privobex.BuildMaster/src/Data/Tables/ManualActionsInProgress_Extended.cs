using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ManualActionsInProgress_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ManualActionsInProgress_Extended
{
    public YNIndicator ActionComplete_Indicator { get; set; }
    public DateTime? ActionStarted_Date { get; set; }
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string AssignedTo_Principal_Name { get; set; }
    public string Build_Number { get; set; }
    public int Execution_Id { get; set; }
    public int ManualAction_Sequence { get; set; }
    public int? Release_Id { get; set; }
    public string Release_Name { get; set; }
    public string Task_Description { get; set; }
    public string Task_Name { get; set; }
}
