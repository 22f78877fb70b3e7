namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of setting a server's status: runs Servers_UpdateServerStatus through <see cref="DB.Servers_UpdateServerStatus"/>.
/// </summary>
public sealed class Environments_UpdateServerStatus(int? Server_Id, string ServerStatus_Code)
{
    public void ExecuteNonQuery() => DB.Servers_UpdateServerStatus(Server_Id, ServerStatus_Code);
}
