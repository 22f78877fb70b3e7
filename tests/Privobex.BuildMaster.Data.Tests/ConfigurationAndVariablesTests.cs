using System.Text;
using Privobex.BuildMaster.Extensibility;
using Privobex.ExecutionEngine.Variables;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// Settings and variables as the program reads them: BuildMasterConfig over the Configuration
/// table, and $variables resolved in an application's scope, on the database tests/run sets up.
/// </summary>
public sealed class ConfigurationAndVariablesTests
{
    [Fact]
    public void SettingWrittenThroughBuildMasterConfigIsReadBack()
    {
        BuildMasterConfig.Agents.PowerShellScanTimeout = 17;
        BuildMasterConfig.Agents.EnforceServerRestrictions = true;

        Assert.Equal("17", DB.Configuration_GetValue("Agents.PowerShellScanTimeout").Value_Text);
        Assert.Equal(17, BuildMasterConfig.Agents.PowerShellScanTimeout);
        Assert.True(BuildMasterConfig.Agents.EnforceServerRestrictions);
    }

    [Fact]
    public void UnsetSettingGivesItsDefault()
    {
        DB.Configuration_SetValue("Agents.ListenerPort", null);
        BuildMasterConfig.InvalidateCache();

        Assert.Equal(46336, BuildMasterConfig.Agents.ListenerPort);
    }

    [Fact]
    public void ApplicationVariableOverridesGlobalOne()
    {
        var name = "v" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication("vars-" + name);
        var otherAppId = DB.Applications_CreateApplication("other-" + name);
        DB.Variables_CreateOrUpdateVariable(name, "S", Encoding.UTF8.GetBytes("global value"));
        DB.Variables_CreateOrUpdateVariable(name, "S", Encoding.UTF8.GetBytes("application value"), Application_Id: appId);

        Assert.Equal("application value", Evaluate("$" + name, appId));
        Assert.Equal("global value", Evaluate("$" + name, otherAppId));
    }

    [Fact]
    public void VariableMarkedToEvaluateResolvesTheVariablesInIt()
    {
        var name = "w" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication("eval-" + name);
        DB.Variables_CreateOrUpdateVariable(name + "Host", "S", Encoding.UTF8.GetBytes("db01"), Application_Id: appId);
        DB.Variables_CreateOrUpdateVariable(name, "S", Encoding.UTF8.GetBytes("Server=$" + name + "Host"), Application_Id: appId, EvaluateVariables_Indicator: true);

        Assert.Equal("Server=db01", Evaluate("$" + name, appId));
    }

    private static string Evaluate(string text, int? applicationId)
    {
        var context = new BuildMasterVariableEvaluationContext(new SimpleBuildMasterContext(applicationId: applicationId));
        return ProcessedString.Parse(text).Evaluate(context).AsString();
    }
}

/// <summary>The messenger's encryption key: made once and kept in the configuration, so every node reads the same key.</summary>
public sealed class MessengerKeyTests
{
    [Fact]
    public void KeyIsStoredOnFirstUseAndReadBackAfter()
    {
        var first = Privobex.BuildMaster.Messaging.MessengerConfig.GetKey().ToString();

        Assert.Equal(first, Privobex.BuildMaster.Messaging.MessengerConfig.GetKey().ToString());
        Assert.Equal(first, DB.Configuration_GetValue("Service.MessengerEncryptionKey").Value_Text);
    }
}
