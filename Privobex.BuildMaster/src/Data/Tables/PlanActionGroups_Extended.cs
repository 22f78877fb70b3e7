namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PlanActionGroups_Extended, with the columns its readers use.
/// </summary>
public sealed partial class PlanActionGroups_Extended
{
    public string ActionGroup_Name { get; set; }
    public int? Action_Count { get; set; }
    public bool Active_Indicator { get; set; }
    public int Application_Id { get; set; }
    public int? Deployable_Id { get; set; }
    public int Environment_Id { get; set; }
    public string InUse_Indicator { get; set; }
    public string PlanActionGroup_ActionGroup_Description { get; set; }
    public string PlanActionGroup_ActionGroup_Name { get; set; }
    public string PlanActionGroup_Predicate_Configuration { get; set; }
    public int? PlanActionGroup_Server_Id { get; set; }
    public string PlanActionGroup_Server_Variable_Name { get; set; }
    public int? Plan_ActionGroup_Count { get; set; }
    public string Plan_ActionGroup_Description { get; set; }
    public string Plan_ActionGroup_Name { get; set; }
    public int Plan_Id { get; set; }
    public string Plan_Predicate_Configuration { get; set; }
    public int? Plan_Server_Id { get; set; }
    public string Plan_Server_Variable_Name { get; set; }
}
