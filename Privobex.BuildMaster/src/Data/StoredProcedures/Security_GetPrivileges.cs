namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Security_GetPrivileges through <see cref="DB.Security_GetPrivileges"/>.
/// </summary>
public sealed class Security_GetPrivileges(string PrincipalType_Code)
{
    public IList<Tables.Privileges_Extended> Execute() => DB.Security_GetPrivileges(PrincipalType_Code);
}
