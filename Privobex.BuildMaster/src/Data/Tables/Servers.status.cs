using System.Text.RegularExpressions;

namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Servers
{
    /// <summary>
    /// The older pages' name of the server's agent type, in words ("Local Agent", "Tcp Agent"); empty when the
    /// server has no agent configuration.
    /// </summary>
    public string Agent_Name => this.AgentName.Value == null ? string.Empty : Regex.Replace(this.AgentName.Value, "(?<=[a-z0-9])(?=[A-Z])", " ");
}
