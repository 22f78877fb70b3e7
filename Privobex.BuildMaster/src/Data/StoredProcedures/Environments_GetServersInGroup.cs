using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of the servers of a group: runs Servers_GetServersInGroup through <see cref="DB.Servers_GetServersInGroup"/>.
/// </summary>
public sealed class Environments_GetServersInGroup(int? ServerGroup_Id, string IncludeInactive_Indicator)
{
    public IList<Tables.Servers> Execute() => DB.Servers_GetServersInGroup(ServerGroup_Id, IncludeInactive_Indicator == null ? null : (YNIndicator)IncludeInactive_Indicator);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
