namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ServerRolesEnvironments_Merged, with the columns its readers use.
/// </summary>
public sealed partial class ServerRolesEnvironments_Merged
{
    public int Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public int? ServerRole_Id { get; set; }
}
