using System.Text;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.Web.Controls;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>A variable's value shown through the renderer its application group declares, as the overview pages show it.</summary>
public sealed class VariableValueRendererTests
{
    [Fact]
    public async Task GroupRendererShapesTheValueOfAnApplicationInThatGroup()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var groupId = DB.ApplicationGroups_GetOrCreateApplicationGroup("group-" + suffix);
        var appId = DB.Applications_CreateApplication("render-" + suffix, ApplicationGroup_Id: groupId);
        await new DB.Context().VariableValueRenderers_CreateOrUpdateVariableValueRendererAsync("$Color" + suffix, "<b>$Value</b>", null, groupId, null);
        DB.Variables_CreateOrUpdateVariable("Color" + suffix, "S", Encoding.UTF8.GetBytes("blue"), Application_Id: appId);
        var variable = DB.Variables_GetVariablesAccessibleFromScope(Application_Id: appId).Single(v => v.Variable_Name == "Color" + suffix);

        var renderers = VariableValueRenderers.CreateForApplication(appId.Value);
        var result = await renderers.EvaluateAsync(new SimpleBuildMasterContext(applicationId: appId), variable);

        Assert.Equal("<b>blue</b>", Assert.IsType<LiteralHtml>(result.Control).Html);
    }
}
