namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Security_RemovePrivilege through <see cref="DB.Security_RemovePrivilege"/>.
/// </summary>
public sealed class Security_RemovePrivilege(int? Privilege_Id)
{
    public void Execute() => DB.Security_RemovePrivilege(Privilege_Id);
    public void ExecuteNonQuery() => DB.Security_RemovePrivilege(Privilege_Id);
}
