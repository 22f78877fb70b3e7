namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// The older form of saving a server or server group: runs the older
/// <see cref="DB.Servers_CreateOrUpdateServer(string, string, Privobex.Data.YNIndicator?, string, string, string, string, string, Privobex.Data.YNIndicator?, int?)"/>
/// with the group flag as the server's type; the older description and operations account have no column here.
/// </summary>
public sealed class Environments_CreateOrUpdateServer(int? Server_Id, string Server_Name, string ServerGroup_Indicator, string Server_Description, string Operations_UserName, string Operations_Password_Text, string Active_Indicator)
{
    /// <summary>The id of the server, set once the procedure has run (the new id when one was created).</summary>
    public int? Server_Id { get; private set; } = Server_Id;

    public void ExecuteNonQuery()
    {
        this.Server_Id = DB.Servers_CreateOrUpdateServer(
            Server_Name,
            null,
            Active_Indicator == null ? null : (Privobex.Data.YNIndicator)Active_Indicator,
            ServerGroup_Indicator == Domains.YN.Yes ? Domains.ServerTypeCodes.Group : Domains.ServerTypeCodes.Server,
            null,
            null,
            null,
            null,
            null,
            this.Server_Id);
    }
}
