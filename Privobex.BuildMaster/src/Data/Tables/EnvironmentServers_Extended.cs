using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of EnvironmentServers_Extended, with the columns its readers use.
/// </summary>
public sealed partial class EnvironmentServers_Extended
{
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public string ServerType_Code { get; set; }
    public YNIndicator Server_Active_Indicator { get; set; }
    public int Server_Id { get; set; }
    public string Server_Name { get; set; }
}
