using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The automatic build trigger pages' data: a repository monitor saved as its edit page saves it, read
/// back as the trigger table and the branch page read it, listed while inactive only when asked,
/// deleted; a webhook read back and deleted as its delete page does.
/// </summary>
public sealed class AutomaticBuildTriggerTests
{
    [Fact]
    public async Task RepositoryMonitorIsSavedReadListedAndDeleted()
    {
        var name = "rm-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var db = new DB.Context(false);
        var id = await db.RepositoryMonitors_CreateOrUpdateRepositoryMonitorAsync(name, null, null, "<Monitor />", "0 0/4 * * * ?", false, null, null, "^main$", null);

        var monitor = Assert.Single((await db.RepositoryMonitors_GetRepositoryMonitorAsync(id)).RepositoryMonitors_Extended);
        Assert.Equal((name, "^main$", false), (monitor.RepositoryMonitor_Name, monitor.BranchFilter_Text, (bool)monitor.Active_Indicator));
        Assert.DoesNotContain(DB.RepositoryMonitors_GetRepositoryMonitors(false), m => m.RepositoryMonitor_Id == id);
        Assert.Contains(DB.RepositoryMonitors_GetRepositoryMonitors(true), m => m.RepositoryMonitor_Id == id);

        await db.RepositoryMonitors_DeleteRepositoryMonitorAsync(id);
        Assert.Empty(DB.RepositoryMonitors_GetRepositoryMonitor(id).RepositoryMonitors_Extended);
    }

    [Fact]
    public async Task WebhookIsReadBackAndDeleted()
    {
        var name = "wh-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        var db = new DB.Context(false);
        var id = await db.Webhooks_CreateOrUpdateWebhookAsync(name, null, "<Hook />", true, "Build", null);

        Assert.Equal(name, (await db.Webhooks_GetWebhookAsync(id)).Webhook_Name);
        Assert.Contains(DB.Webhooks_GetWebhooks(false), h => h.Webhook_Id == id);

        await db.Webhooks_DeleteWebhookAsync(id);
        Assert.Null(DB.Webhooks_GetWebhook(id));
    }
}
