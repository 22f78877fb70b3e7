using Microsoft.Data.SqlClient.Server;
using Privobex.Data;
using static Privobex.BuildMaster.Data.TableTypes.TableTypeRecord;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// One variable passed to a new build or execution.
/// </summary>
public sealed class DeploymentVariableEntry : IDeploymentVariableEntry
{
    public string Variable_Name { get; set; }
    public string ValueType_Code { get; set; }
    public byte[] Variable_Value { get; set; }
    public YNIndicator Sensitive_Indicator { get; set; }
    public YNIndicator EvaluateVariables_Indicator { get; set; }

    public SqlDataRecord ToSqlDataRecord() => Create(
        (VarChar("Variable_Name", 100), this.Variable_Name),
        (VarChar("ValueType_Code", 1), this.ValueType_Code),
        (VarBinaryMax("Variable_Value"), this.Variable_Value),
        (VarChar("Sensitive_Indicator", 1), (string)this.Sensitive_Indicator),
        (VarChar("EvaluateVariables_Indicator", 1), (string)this.EvaluateVariables_Indicator)
    );
}
