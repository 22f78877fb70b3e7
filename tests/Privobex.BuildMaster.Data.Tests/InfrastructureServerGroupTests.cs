using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.Data;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The infrastructure the export and import write, while a server group exists.</summary>
public sealed class InfrastructureServerGroupTests
{
    /// <summary>A server group is no server: the infrastructure lists its servers, not the group.</summary>
    [Fact]
    public void Infrastructure_WithAServerGroup_ListsOnlyTheServers()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        var serverId = DB.Servers_CreateOrUpdateServer("srv-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes);
        var groupId = DB.Servers_CreateOrUpdateServer("grp-" + suffix, null, YNIndicator.Yes, Domains.ServerTypeCodes.Group, null, null, serverId.ToString(), null, null, null);

        var read = DB.Infrastructure_GetInfrastructure();
        var infrastructure = new Privobex.BuildMaster.Infrastructure.AllInfrastructureJsonModel(new DB.Outputs.Infrastructure_GetInfrastructure
        {
            // this test's two rows (other tests leave servers of their own in the shared database)
            Servers = read.Servers.Where(s => s.Server_Id == serverId || s.Server_Id == groupId).ToList(),
            Environments_Extended = read.Environments_Extended,
            ServerRoles_Extended = read.ServerRoles_Extended,
            EnvironmentServers_Extended = read.EnvironmentServers_Extended,
            ServerRoleServers = read.ServerRoleServers,
            Variables = read.Variables
        });

        Assert.Equal(new[] { "srv-" + suffix }, infrastructure.Servers.Select(s => s.Name));
    }

    /// <summary>An environment named as its own parent, in other letter case, is refused as the import page validates it.</summary>
    [Fact]
    public void Import_OfAnEnvironmentParentedOnItselfInOtherCase_IsRefused()
    {
        var infrastructure = Newtonsoft.Json.JsonConvert.DeserializeObject<Privobex.BuildMaster.Infrastructure.AllInfrastructureJsonModel>("{\"environments\":[{\"name\":\"Prod\",\"parentName\":\"prod\"}]}");

        Assert.Throws<InvalidOperationException>(infrastructure.ValidateForImport);
    }
}
