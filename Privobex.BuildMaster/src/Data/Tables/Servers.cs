using System.Xml.Linq;
using Privobex.Data;
using Privobex.Serialization;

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
    public string ServerInformation_Configuration { get; set; }

    /// <summary>
    /// The name of the agent's type ("TcpAgent", "SshAgent", ...), read from the persisted agent
    /// configuration when first asked for; null when the server has none.
    /// </summary>
    public Lazy<string> AgentName => new(() => string.IsNullOrEmpty(this.Agent_Configuration) ? null : XDocument.Parse(this.Agent_Configuration).Root.Name.LocalName.Split('.').Last());

    /// <summary>
    /// What the server checker last learned about the server; null when nothing is stored.
    /// </summary>
    public BuildMaster.Servers.ServerInformation ServerInformation => string.IsNullOrEmpty(this.ServerInformation_Configuration) ? null : Persistence.DeserializeFromPersistedObjectXml<BuildMaster.Servers.ServerInformation>(this.ServerInformation_Configuration);
}
