using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of a server's details: runs Servers_GetServer through <see cref="DB.Servers_GetServer"/>.
/// </summary>
public sealed class Environments_GetServer(int? Server_Id)
{
    public DB.Outputs.Servers_GetServer Execute() => DB.Servers_GetServer(Server_Id);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
