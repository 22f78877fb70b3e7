/*
 * Read-only variable record whose value is raw bytes, with two yes/no flags.
 */
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public interface IVariableData
{
    string? Variable_Name { get; }
    string? ValueType_Code { get; }
    byte[]? Variable_Value { get; }
    YNIndicator Sensitive_Indicator { get; }
    YNIndicator EvaluateVariables_Indicator { get; }
}
