using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Environments_GetEnvironment through <see cref="DB.Environments_GetEnvironment"/>.
/// </summary>
public sealed class Environments_GetEnvironment(int? Environment_Id)
{
    public DB.Outputs.Environments_GetEnvironment Execute() => DB.Environments_GetEnvironment(Environment_Id);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
