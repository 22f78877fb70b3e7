using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Servers, with the columns its readers use.
/// </summary>
public sealed partial class Servers
{
    public YNIndicator Active_Indicator { get; set; }
    public string Agent_Configuration { get; set; }
    public string Agent_Version { get; set; }
    public string ServerType_Code { get; set; }
    public int Server_Id { get; set; }
    public string Server_Name { get; set; }
    public string ServerStatus_Code { get; set; }
}
