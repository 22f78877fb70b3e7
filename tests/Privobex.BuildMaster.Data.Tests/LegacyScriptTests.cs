using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The legacy script library (/administration/legacy-scripts), on the database tests/run sets up.
/// </summary>
public sealed class LegacyScriptTests
{
    [Fact]
    public void ScriptIsSavedWithItsLatestVersionParametersAndVariables()
    {
        var id = DB.Scripts_CreateOrUpdateScript(null, "ls-" + Guid.NewGuid().ToString("N").Substring(0, 10), null, "sh", true, true)!.Value;
        DB.Scripts_CreateVersion(null, id, "echo 1"u8.ToArray());
        DB.Scripts_CreateVersion(null, id, "echo 2"u8.ToArray());
        DB.Scripts_CreateOrUpdateParameter(id, "Target", Domains.ScriptParameterTypes.Standard, "/tmp", "where to");
        DB.Scripts_CreateOrUpdateVariable(id, "Mode", "fast");
        DB.Scripts_CreateOrUpdateVariable(id, "Mode", "slow");

        var info = DB.Scripts_GetScript(id);
        Assert.Equal("echo 2", System.Text.Encoding.UTF8.GetString(info.Scripts_Extended.Single().LatestVersion_Bytes));
        Assert.Equal("/tmp", info.ScriptParameters.Single().DefaultValue_Text);
        Assert.Equal("slow", info.ScriptVariables.Single().Value_Text);
        Assert.Contains(DB.Scripts_GetScripts(null, Domains.YN.No), s => s.Script_Id == id);

        DB.Scripts_CreateOrUpdateScript(id, info.Scripts_Extended.Single().Script_Name, null, "sh", false, true);
        Assert.DoesNotContain(DB.Scripts_GetScripts(null, Domains.YN.No), s => s.Script_Id == id);
        DB.Scripts_DeleteScript(id);
        Assert.Empty(DB.Scripts_GetScript(id).Scripts_Extended);
    }
}
