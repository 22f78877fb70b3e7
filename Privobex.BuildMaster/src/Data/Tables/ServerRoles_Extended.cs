namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ServerRoles_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ServerRoles_Extended
{
    public int? Environments_Count { get; set; }
    public int ServerRole_Id { get; set; }
    public string ServerRole_Name { get; set; }
    public int? Servers_Count { get; set; }
}
