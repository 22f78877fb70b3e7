namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ServerRoleServers, with the columns its readers use.
/// </summary>
public sealed partial class ServerRoleServers
{
}
