namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older name of deleting a server: runs Servers_DeleteServer through <see cref="DB.Servers_DeleteServer"/>.
/// </summary>
public sealed class Environments_DeleteServer(int? Server_Id)
{
    public void ExecuteNonQuery() => DB.Servers_DeleteServer(Server_Id);
}
