using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeploymentPlanActionGroups_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DeploymentPlanActionGroups_Extended
{
    public string ActionGroup_Description { get; set; }
    public int ActionGroup_Id { get; set; }
    public string ActionGroup_Name { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public string Deployable_Name { get; set; }
    public int? DeploymentPlanActionGroup_Count { get; set; }
    public int DeploymentPlanActionGroup_Id { get; set; }
    public int DeploymentPlanActionGroup_Sequence { get; set; }
    public int? DeploymentPlan_Id { get; set; }
    public YNIndicator Iterate_Deployables_Indicator { get; set; }
    public YNIndicator Iterate_Servers_Indicator { get; set; }
    public YNIndicator? OnFailure_Continue_Indicator { get; set; }
    public int? OnFailure_DeploymentPlanActionGroup_Id { get; set; }
    public string OnFailure_DeploymentPlanActionGroup_Name { get; set; }
    public int? OnFailure_DeploymentPlanActionGroup_Sequence { get; set; }
    public int? OnSuccess_DeploymentPlanActionGroup_Id { get; set; }
    public string OnSuccess_DeploymentPlanActionGroup_Name { get; set; }
    public int? OnSuccess_DeploymentPlanActionGroup_Sequence { get; set; }
    public YNIndicator Parallel_Indicator { get; set; }
    public string Predicate_Configuration { get; set; }
    public int? Referenced_Application_Id { get; set; }
    public string Referenced_Application_Name { get; set; }
    public string ServerType_Code { get; set; }
    public int? Server_Id { get; set; }
    public string Server_Name { get; set; }
    public string Server_Variable_Name { get; set; }
}
