using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Variables_GetVariableValues, with the columns its readers use.
/// </summary>
public sealed partial class Variable_Values
{
    public string Scope_Code { get; set; }
    public YNIndicator Sensitive_Indicator { get; set; }
    public string Value_Text { get; set; }
    public string Variable_Name { get; set; }
}
