using System.IO;
using System.Web;
using Privobex.BuildMaster.Configuration;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older scope-and-key settings (CoreExConfig over DatabaseConfigSource) and the database
/// cleanup (DbCleanupMan), on the database tests/run sets up.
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
}
