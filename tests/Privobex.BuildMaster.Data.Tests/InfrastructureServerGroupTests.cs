using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.Data;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The infrastructure the export and import read, while a server group exists.</summary>
public sealed class InfrastructureServerGroupTests
{
    /// <summary>A server group is no server: the infrastructure lists its servers, not the group.</summary>
    [Fact]
    public void Infrastructure_WithAServerGroup_ListsOnlyTheServers()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        var serverId = DB.Servers_CreateOrUpdateServer("srv-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        var groupId = DB.Servers_CreateOrUpdateServer("grp-" + suffix, null, YNIndicator.Yes, Domains.ServerTypeCodes.Group, null, null, serverId.ToString(), null, null, null);

        var servers = DB.Infrastructure_GetInfrastructure().Servers.Select(s => s.Server_Id).ToList();

        Assert.Contains(serverId.Value, servers);
        Assert.DoesNotContain(groupId.Value, servers);
    }
}
