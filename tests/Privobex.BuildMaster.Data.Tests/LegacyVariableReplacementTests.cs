using System.Text;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.Serialization;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// Variables replaced in an extension's persistent properties through the older evaluation
/// context (StandardVariableEvaluationContext reading the scope's values from the database), the
/// work VariableReplacer hands on to Util.Variables.
/// </summary>
public sealed class LegacyVariableReplacementTests
{
    [Fact]
    public void PersistentPropertiesTakeTheApplicationAndReleaseValues()
    {
        var name = "lv" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(name);
        DB.Variables_CreateOrUpdateVariable(name + "Region", "S", Encoding.UTF8.GetBytes("global"));
        DB.Variables_CreateOrUpdateVariable(name + "Region", "S", Encoding.UTF8.GetBytes("eu"), Application_Id: appId);
        DB.Variables_CreateOrUpdateVariable(name + "Tier", "S", Encoding.UTF8.GetBytes("bronze"), Application_Id: appId);
        DB.Releases_CreateOrUpdateRelease(appId, "1.0.0", null, null);
        DB.Variables_CreateOrUpdateReleaseVariable(DB.Releases_GetReleaseSlim(appId, "1.0.0")!.Release_Id, name + "Tier", "S", Encoding.UTF8.GetBytes("gold"), null, null);
        var settings = new Settings { Target = "$" + name + "Region-${" + name + "Tier}", Hosts = ["web.$" + name + "Region"] };

        var context = new StandardVariableEvaluationContext(new SimpleBuildMasterContext(null, appId, "1.0.0"));
        Util.Variables.ApplyVariableReplacementsToPersistentProperties(settings, context);

        Assert.Equal("eu-gold", settings.Target);
        Assert.Equal(["web.eu"], settings.Hosts);
        Assert.Null(context.GetVariableValue(name + "Missing"));
    }

    public sealed class Settings : IExtensible
    {
        [Persistent]
        public string Target { get; set; }
        [Persistent]
        public string[] Hosts { get; set; }
    }
}
