using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PlanActions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class PlanActions_Extended
{
    public string Action_Configuration { get; set; }
    public string Action_Description { get; set; }
    public int Action_Sequence { get; set; }
    public string ActionType_Name { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public int? ExtensionConfiguration_Id { get; set; }
    public YNIndicator LogFailureAsWarning_Indicator { get; set; }
    public YNIndicator ResumeNextOnFailure_Indicator { get; set; }
    public int? Retry_Count { get; set; }
    public int? Server_Id { get; set; }
    public string Server_Variable_Name { get; set; }
    public YNIndicator Shared_Indicator { get; set; }
    public int? Target_Server_Id { get; set; }
    public string Target_Server_Variable_Name { get; set; }
}
