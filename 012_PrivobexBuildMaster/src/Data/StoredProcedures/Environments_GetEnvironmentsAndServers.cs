using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Environments_GetEnvironmentsAndServers through <see cref="DB.Environments_GetEnvironmentsAndServers"/>.
/// </summary>
public sealed class Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Servers_Indicator)
{
    public DB.Outputs.Environments_GetEnvironmentsAndServers Execute() => DB.Environments_GetEnvironmentsAndServers(IncludeInactive_Servers_Indicator);
    public DataSet ExecuteDataSet(params string[] tableNames) => ResultForms.Set(this.Execute(), tableNames);
}
