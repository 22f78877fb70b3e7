using System.Data.Common;
using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;

#nullable enable

namespace Privobex.BuildMaster.Data;

public static class DBExtensions
{
    public static void Deconstruct(this DB.Outputs.ConfigurationFiles_GetConfigurationFiles c, out IList<Tables.ConfigurationFiles_Extended> files, out IList<Tables.ConfigurationFileInstances_Extended> instances)
    {
        ArgumentNullException.ThrowIfNull(c);
        files = c.ConfigurationFiles_Extended;
        instances = c.ConfigurationFileInstances_Extended;
    }

    /// <summary>
    /// The node's own address wins unless ignoreOverride is set; otherwise the port is taken from
    /// the service endpoint and joined to the node's DNS host name.
    /// </summary>
    public static string? GetMessengerEndpoint(this Tables.ClusterNodes node, bool ignoreOverride = false)
    {
        ArgumentNullException.ThrowIfNull(node);

        if (!ignoreOverride && !string.IsNullOrWhiteSpace(node.MessengerEndpointAddress_Text))
            return node.MessengerEndpointAddress_Text;

        var endpoint = BuildMasterConfig.Service.MessengerEndpoint;
        if (!string.IsNullOrWhiteSpace(endpoint)
            && endpoint.StartsWith("tcp://")
            && endpoint.LastIndexOf(':') is var lastColonIndex and >= 0 && lastColonIndex < endpoint.Length - 1
            && int.TryParse(endpoint[(lastColonIndex + 1)..], out var port)
            && node.Node_Configuration.TryDeserializeFromPersistedObjectXml<ClusterNodeConfiguration>(out var config, rewriteRawXml: false)
            && !string.IsNullOrWhiteSpace(config.DnsHostName))
        {
            return $"tcp://{config.DnsHostName}:{port}";
        }

        return null;
    }

    public static RaftId RaftId(this Tables.Rafts raft)
    {
        return new RaftId(raft.Raft_Id, raft.Raft_Name);
    }

    public static bool IsDefaultRaft(this Tables.Rafts? raft)
    {
        // The comparison ignores case, and a null raft yields false.
        return string.Equals(raft?.Raft_Name, RaftRepository2.DefaultName, StringComparison.OrdinalIgnoreCase);
    }
}
