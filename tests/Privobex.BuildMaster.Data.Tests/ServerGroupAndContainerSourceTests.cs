using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older administration pages' server groups and container sources, on the database tests/run
/// sets up.
/// </summary>
public sealed class ServerGroupAndContainerSourceTests
{
    private static string NewName() => "adm-" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void ServerGroupSavedThroughTheOlderFormHoldsItsActiveServers()
    {
        var a = DB.Servers_CreateOrUpdateServer(NewName(), Active_Indicator: true);
        var b = DB.Servers_CreateOrUpdateServer(NewName(), Active_Indicator: false);

        var groupId = DB.Servers_CreateOrUpdateServer(NewName(), null, YNIndicator.Yes, Domains.ServerTypeCodes.Pool, null, null, a + "," + b, null, null, null);

        var group = StoredProcs.Environments_GetServers("Y").Execute().Single(s => s.Server_Id == groupId);
        Assert.Equal("Y", group.ServerGroup_Indicator);
        Assert.Equal(Domains.ServerTypeCodes.Pool, group.ServerType_Code);
        Assert.Equal([a.Value], DB.Servers_GetServersInGroup(groupId).Select(s => s.Server_Id));
        Assert.Equal(new[] { a.Value, b.Value }.OrderBy(i => i), StoredProcs.Environments_GetServersInGroup(groupId, "Y").Execute().Select(s => s.Server_Id).OrderBy(i => i));

        StoredProcs.Environments_UpdateServerGroupServers(groupId, b.ToString()).Execute();
        Assert.Equal([b.Value], DB.Servers_GetServersInGroup(groupId, true).Select(s => s.Server_Id));
    }

    [Fact]
    public void ContainerSourceIsCreatedUpdatedAndDeleted()
    {
        var name = NewName();
        var id = DB.ContainerSources_CreateOrUpdateContainerSource("https://registry.example", name, "creds", null);

        DB.ContainerSources_CreateOrUpdateContainerSource("https://other.example", name, "", id);
        var source = DB.ContainerSources_GetContainerSource(id, null);
        Assert.Equal("https://other.example", source.Registry_Url);
        Assert.Null(source.Credential_Name);
        Assert.Equal(id, DB.ContainerSources_GetContainerSource(null, name).ContainerSource_Id);
        Assert.Contains(new DB.Context(false).ContainerSources_GetContainerSources(), s => s.ContainerSource_Id == id);

        DB.ContainerSources_DeleteContainerSource(id);
        Assert.Null(DB.ContainerSources_GetContainerSource(id, null));
    }

    [Fact]
    public void PackageSourceOfTheAdministrationTabIsAUniversalPackageSourceResource()
    {
        var name = NewName();
        var id = DB.PackageSources_CreateOrUpdatePackageSource("http://127.0.0.1:9/upack/feed/", name, "", Domains.PackageSourceTypes.Universal);

        var resource = new DB.Context(false).SecureResources_GetSecureResource(id);
        Assert.Equal(name, resource.SecureResource_Name);
        Assert.Equal("http://127.0.0.1:9/upack/feed/", Assert.IsType<Privobex.Extensions.SecureResources.UniversalPackageSource>(resource.Resource).ApiEndpointUrl);
        Assert.Contains(new DB.Context(false).PackageSources_GetPackageSources(), s => s.PackageSource_Id == id && s.PackageSource_Name == name);

        DB.PackageSources_DeletePackageSource(id);
        Assert.Null(DB.PackageSources_GetPackageSource(id));
    }

    [Fact]
    public void PackageSourceKeepsTheTypeItWasSavedWith()
    {
        var id = DB.PackageSources_CreateOrUpdatePackageSource("http://127.0.0.1:9/nuget/feed/", NewName(), "", Domains.PackageSourceTypes.NuGet);

        Assert.Equal(Domains.PackageSourceTypes.NuGet, DB.PackageSources_GetPackageSource(id).PackageSourceType_Code);
        Assert.Equal(Domains.PackageSourceTypes.NuGet, Assert.Single(new DB.Context(false).PackageSources_GetPackageSources(), s => s.PackageSource_Id == id).PackageSourceType_Code);
    }

    [Fact]
    public async Task TemplatesSourceIsStoredAsAGeneralResource()
    {
        await Privobex.BuildMaster.Packages.ProGetClient.EnsureTemplatesSourceAsync();

        var resource = await new DB.Context(false).SecureResources_GetSecureResourceByNameAsync("Templates");
        Assert.Equal(Privobex.Extensibility.SecureResources.SecureResourceType.General, resource.ResourceType);
    }
}
