using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older pages' script assets (/scripts/create-shell, edit-shell, delete), on the database
/// tests/run sets up.
/// </summary>
public sealed class ScriptAssetTests
{
    [Fact]
    public async Task ScriptAssetIsCreatedFoundByNameSavedAndDeleted()
    {
        var appId = DB.Applications_CreateApplication("sa-" + Guid.NewGuid().ToString("N").Substring(0, 10))!.Value;
        var id = DB.ScriptAssets_CreateOrUpdateScript("build.sh", appId, [], null, null, null)!.Value;

        Assert.Equal(id, DB.ScriptAssets_GetScriptByName("BUILD.SH", appId).ScriptAsset_Id);
        Assert.Null(DB.ScriptAssets_GetScriptByName("build.sh", null));

        await new DB.Context(false).ScriptAssets_CreateOrUpdateScriptAsync("build.sh", appId, "echo hi"u8.ToArray(), null, null, id);
        var script = DB.ScriptAssets_GetScript(id);
        Assert.Equal("echo hi", System.Text.Encoding.UTF8.GetString(script.Script_Text));
        Assert.Contains(DB.ScriptAssets_GetScripts(appId), s => s.ScriptAsset_Id == id);

        await new DB.Context(false).ScriptAssets_DeleteScriptAsync(id);
        Assert.Null(DB.ScriptAssets_GetScript(id));
    }
}
