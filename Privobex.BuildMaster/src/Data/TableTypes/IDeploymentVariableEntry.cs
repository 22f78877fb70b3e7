using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IDeploymentVariableEntry : ITableValuedInput
{
    string Variable_Name { get; }
    string ValueType_Code { get; }
    byte[] Variable_Value { get; }
    YNIndicator Sensitive_Indicator { get; }
    YNIndicator EvaluateVariables_Indicator { get; }
}
