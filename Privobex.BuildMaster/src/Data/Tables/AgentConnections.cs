namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of AgentConnections, with the columns its readers use.
/// </summary>
public sealed partial class AgentConnections
{
}
