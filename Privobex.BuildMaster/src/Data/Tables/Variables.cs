using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Variables, with the columns its readers use.
/// </summary>
public sealed partial class Variables : Privobex.BuildMaster.Data.IVariableData
{
    public int? ApplicationGroup_Id { get; set; }
    public int? Application_Id { get; set; }
    public int? Deployable_Id { get; set; }
    public int? Environment_Id { get; set; }
    public YNIndicator EvaluateVariables_Indicator { get; set; }
    public YNIndicator Sensitive_Indicator { get; set; }
    public int? ServerRole_Id { get; set; }
    public int? Server_Id { get; set; }
    public string ValueType_Code { get; set; }
    public int Variable_Id { get; set; }
    public string Variable_Name { get; set; }
    public byte[] Variable_Value { get; set; }
}
