namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// A role and its tasks, through <see cref="DB.Security_GetRoles"/> and <see cref="DB.Security_GetRoleTasks"/>.
/// </summary>
public sealed class Security_GetRole(int? Role_Id)
{
    public Security_GetRole_Output Execute() => new()
    {
        Roles = DB.Security_GetRoles(Role_Id),
        RoleTasks_Extended = DB.Security_GetRoleTasks(Role_Id)
    };

    public sealed class Security_GetRole_Output
    {
        public IList<Tables.Roles> Roles { get; init; }
        public IList<Tables.RoleTasks_Extended> RoleTasks_Extended { get; init; }
    }
}
