namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Plans_InApplications, with the columns its readers use.
/// </summary>
public sealed partial class Plans_InApplications
{
    public string ActionGroup_Description { get; set; }
    public int ActionGroup_Id { get; set; }
    public string ActionGroup_Name { get; set; }
    public string ActionType_Name { get; set; }
    public string Action_Description { get; set; }
    public int? Action_Sequence { get; set; }
    public bool Active_Indicator { get; set; }
    public int Application_Id { get; set; }
    public string Deployable_Name { get; set; }
    public int Environment_Id { get; set; }
    public bool OverridesReferenced_Indicator { get; set; }
    public bool PlanActionGroup_Active_Indicator { get; set; }
    public int PlanActionGroup_Id { get; set; }
    public int PlanActionGroup_Sequence { get; set; }
    public string Predicate_Configuration { get; set; }
    public string ServerGroup_Indicator { get; set; }
    public int? Server_Id { get; set; }
    public string Server_Name { get; set; }
    public string Server_Variable_Name { get; set; }
    public bool Shared_Indicator { get; set; }
    public string Target_ServerGroup_Indicator { get; set; }
    public int? Target_Server_Id { get; set; }
    public string Target_Server_Name { get; set; }
    public string Target_Server_Variable_Name { get; set; }
}
