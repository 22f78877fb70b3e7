using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of the servers list: runs Servers_GetServers through <see cref="DB.Servers_GetServers"/>.
/// </summary>
public sealed class Environments_GetServers(string IncludeInactive_Indicator)
{
    public IList<Tables.Servers> Execute() => DB.Servers_GetServers(IncludeInactive_Indicator == null ? null : (YNIndicator)IncludeInactive_Indicator);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
