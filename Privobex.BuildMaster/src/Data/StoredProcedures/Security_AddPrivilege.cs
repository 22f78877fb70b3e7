namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Security_AddPrivilege through <see cref="DB.Security_AddPrivilege"/>.
/// </summary>
public sealed class Security_AddPrivilege(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);
    public void ExecuteNonQuery() => DB.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);
}
