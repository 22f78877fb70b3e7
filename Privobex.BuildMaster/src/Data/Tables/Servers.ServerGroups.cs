namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Servers
{
    /// <summary>"Y" for a server group or pool, "N" for a plain server.</summary>
    public string ServerGroup_Indicator => this.ServerType_Code is "G" or "P" ? "Y" : "N";
}
