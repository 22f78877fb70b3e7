namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Security_DeleteRole through <see cref="DB.Security_DeleteRole"/>.
/// </summary>
public sealed class Security_DeleteRole(int? Role_Id)
{
    public void Execute() => DB.Security_DeleteRole(Role_Id);
    public void ExecuteNonQuery() => DB.Security_DeleteRole(Role_Id);
}
