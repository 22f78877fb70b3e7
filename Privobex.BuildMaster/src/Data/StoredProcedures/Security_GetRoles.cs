using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Security_GetRoles through <see cref="DB.Security_GetRoles"/>.
/// </summary>
public sealed class Security_GetRoles(int? Role_Id)
{
    public IList<Tables.Roles> Execute() => DB.Security_GetRoles(Role_Id);
    public DataTable ExecuteDataTable() => ResultForms.Table(this.Execute());
}
