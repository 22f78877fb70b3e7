using System.IO;
using System.Web;
using Newtonsoft.Json;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Infrastructure;
using Privobex.Data;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older scope-and-key settings (CoreExConfig over DatabaseConfigSource), the database
/// cleanup (DbCleanupMan) and the infrastructure JSON, on the database tests/run sets up.
/// </summary>
public sealed class CoreSettingsAndCleanupTests
{
    [Fact]
    public void SettingWrittenThroughCoreExConfigIsReadBack()
    {
        CoreExConfig.MailServerPort = 2525;

        Assert.Equal(2525, CoreExConfig.MailServerPort);
        Assert.Equal("2525", DB.Configuration_GetValue("CoreEx", "MailServerPort", null));
    }

    [Fact]
    public void WriteInsideAWebRequestIsSeenByTheRequestsLaterReads()
    {
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
        try
        {
            CoreExConfig.ApiKey = "first";
            Assert.Equal("first", CoreExConfig.ApiKey);

            CoreExConfig.ApiKey = "second";
            Assert.Equal("second", CoreExConfig.ApiKey);
        }
        finally
        {
            HttpContext.Current = null;
        }
    }

    [Fact]
    public async Task CleanupListsTheTablesAndDropsNoneItsRuleDoesNotName()
    {
        var name = "cleanup-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        DB.Applications_CreateApplication(name);

        using (var cleanup = DbCleanupMan.Create())
        {
            var tables = await cleanup.GetAllTableRowsAsync();
            Assert.Contains(tables, t => t.Name == "Applications" && t.Size > 0 && !t.Legacy);

            await cleanup.StrikeLegacyTablesAsync();
            await cleanup.CompleteAsync();
        }

        Assert.Equal(name, DB.Applications_GetApplication(Application_Name: name).Application_Name);
    }

    [Fact]
    public void ServerExportedAsInfrastructureJsonIsImportedWithItsAgent()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: "infra-" + suffix);
        DB.Servers_CreateOrUpdateServer("infra-" + suffix, Persistence.SerializeToPersistedObjectXml(new LocalAgent()), YNIndicator.Yes, EnvironmentIds_Csv: environmentId.ToString());

        // the export as the program makes it, of this test's server and environment alone (other tests, running at
        // the same time, share the database)
        var all = DB.Infrastructure_GetInfrastructure();
        var infrastructure = new DB.Outputs.Infrastructure_GetInfrastructure
        {
            Servers = all.Servers.Where(s => s.Server_Name == "infra-" + suffix).ToList(),
            Environments_Extended = all.Environments_Extended.Where(e => e.Environment_Id == environmentId).ToList(),
            ServerRoles_Extended = [],
            EnvironmentServers_Extended = all.EnvironmentServers_Extended,
            ServerRoleServers = all.ServerRoleServers,
            Variables = all.Variables.Where(v => v.Environment_Id == environmentId).ToList()
        };
        var json = new StringWriter();
        new AllInfrastructureJsonModel(infrastructure).Write(json, true);

        var imported = new JsonSerializer().Deserialize<AllInfrastructureJsonModel>(new JsonTextReader(new StringReader(json.ToString())));
        imported.ValidateForImport();
        var server = Assert.Single(imported.Servers);
        Assert.Equal("local", server.ServerType);
        Assert.Equal("LocalAgent", server.AgentType);
        Assert.Equal(["infra-" + suffix], server.Environments);
        Assert.IsType<LocalAgent>(Persistence.DeserializeFromPersistedObjectXml(server.GetAgentXml()));
    }
}
