using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs ApplicationGroups_GetApplicationGroups through <see cref="DB.ApplicationGroups_GetApplicationGroups"/>.
/// </summary>
public sealed class ApplicationGroups_GetApplicationGroups
{
    public IList<Tables.ApplicationGroups> Execute() => DB.ApplicationGroups_GetApplicationGroups();
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
