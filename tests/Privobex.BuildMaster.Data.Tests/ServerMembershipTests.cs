using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older environment and server group pages: a group saved through their wrapper, and servers
/// added to and removed from an environment or a group one at a time, on the database tests/run sets up.
/// </summary>
public sealed class ServerMembershipTests
{
    private static string NewName() => "agents-" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void ServerGroupPagesCreateAGroupAndChangeItsServers()
    {
        var a = DB.Servers_CreateOrUpdateServer(NewName());
        var b = DB.Servers_CreateOrUpdateServer(NewName());

        var save = StoredProcs.Environments_CreateOrUpdateServer(null, NewName(), Domains.YN.Yes, null, null, null, Domains.YN.Yes);
        save.ExecuteNonQuery();
        var groupId = save.Server_Id;
        Assert.Equal("Y", StoredProcs.Environments_GetServer(groupId).Execute().Servers.Single().ServerGroup_Indicator);

        StoredProcs.Environments_AddOrRemoveServerFromGroup(a, groupId, Domains.AddOrRemove.Add).ExecuteNonQuery();
        StoredProcs.Environments_AddOrRemoveServerFromGroup(b, groupId, Domains.AddOrRemove.Add).ExecuteNonQuery();
        StoredProcs.Environments_AddOrRemoveServerFromGroup(a, groupId, Domains.AddOrRemove.Remove).ExecuteNonQuery();

        Assert.Equal([b.Value], StoredProcs.Environments_GetServersInGroup(groupId, Domains.YN.Yes).Execute().Select(s => s.Server_Id));
    }

    [Fact]
    public void EnvironmentServersPageAddsAndRemovesAServer()
    {
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(NewName());
        var serverId = DB.Servers_CreateOrUpdateServer(NewName());

        StoredProcs.Environments_AddOrRemoveServer(serverId, environmentId, Domains.AddOrRemove.Add).ExecuteNonQuery();
        Assert.Equal([serverId.Value], StoredProcs.Environments_GetEnvironment(environmentId).Execute().Servers.Select(s => s.Server_Id));

        StoredProcs.Environments_AddOrRemoveServer(serverId, environmentId, Domains.AddOrRemove.Remove).ExecuteNonQuery();
        Assert.Empty(StoredProcs.Environments_GetEnvironment(environmentId).Execute().Servers);
    }
}
