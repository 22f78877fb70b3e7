using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ActionGroupActions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ActionGroupActions_Extended
{
    public int? ActionGroup_Id { get; set; }
    public string Action_Configuration { get; set; }
    public int Action_Sequence { get; set; }
    public YNIndicator Active_Indicator { get; set; }
    public int? ExtensionConfiguration_Id { get; set; }
    public YNIndicator LogFailureAsWarning_Indicator { get; set; }
    public string Long_Description { get; set; }
    public YNIndicator ResumeNextOnFailure_Indicator { get; set; }
    public int? Retry_Count { get; set; }
    public string ServerType_Code { get; set; }
    public int? Server_Id { get; set; }
    public string Server_Name { get; set; }
    public string Server_Variable_Name { get; set; }
    public string Short_Description { get; set; }
    public string Target_ServerType_Code { get; set; }
    public int? Target_Server_Id { get; set; }
    public string Target_Server_Name { get; set; }
    public string Target_Server_Variable_Name { get; set; }
}
