using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ReleaseVariables, with the columns its readers use.
/// </summary>
public sealed partial class ReleaseVariables : Privobex.BuildMaster.Data.IVariableData
{
    public YNIndicator EvaluateVariables_Indicator { get; set; }
    public int? Release_Id { get; set; }
    public YNIndicator Sensitive_Indicator { get; set; }
    public string ValueType_Code { get; set; }
    public string Variable_Name { get; set; }
    public byte[] Variable_Value { get; set; }
}
