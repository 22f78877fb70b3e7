namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ServerRoleServers, with the columns its readers use.
/// </summary>
public sealed partial class ServerRoleServers
{
    public int? ServerRole_Id { get; set; }
    public int? Server_Id { get; set; }
}
