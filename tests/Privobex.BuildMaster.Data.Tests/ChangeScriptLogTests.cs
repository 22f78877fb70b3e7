using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>A change script run directly against a database provider and then logged, as the oldest change script page records it.</summary>
public sealed class ChangeScriptLogTests
{
    [Fact]
    public void LoggedRunIsReadBackAsAnExecutionOfTheScript()
    {
        var applicationId = DB.Applications_CreateApplication("script-log-" + Guid.NewGuid().ToString("N").Substring(0, 10))!.Value;
        DB.Releases_CreateOrUpdateRelease(applicationId, "1.0", "Standard", null);
        var scriptId = DB.DatabaseChangeScripts_CreateOrUpdateChangeScript(applicationId, "1.0", "001-init", "create table t (i int);", YNIndicator.Yes)!.Value;

        var log = StoredProcs.DatabaseChangeScripts_LogExecution(scriptId, Domains.YN.No, "relation \"t\" already exists", null, null, null);
        log.ExecuteNonQuery();

        var execution = DB.DatabaseChangeScripts_GetExecution(log.ScriptExecution_Id);
        Assert.Equal(scriptId, execution.Script_Id);
        Assert.Equal(YNIndicator.No, execution.Success_Indicator);
        Assert.Equal("relation \"t\" already exists", execution.Log_Text);
    }
}
