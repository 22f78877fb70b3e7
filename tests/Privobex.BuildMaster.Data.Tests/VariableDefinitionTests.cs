using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Older system variables (variable definitions) as the older variable pages save and edit them.</summary>
public sealed class VariableDefinitionTests
{
    [Fact]
    public void DefinitionIsSavedAtItsScopeAndEditedInPlace()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: "vardefs-" + suffix);

        var id = DB.Variables_CreateOrUpdateVariableDefinition("Target" + suffix, environmentId: environmentId, value: "one", convertExpressions: YNIndicator.No);
        var sameId = DB.Variables_CreateOrUpdateVariableDefinition("Target" + suffix, environmentId: environmentId, value: "two", convertExpressions: YNIndicator.No);
        var globalId = DB.Variables_CreateOrUpdateVariableDefinition("Target" + suffix, value: "global");
        Assert.Equal(id, sameId);
        Assert.NotEqual(id, globalId);

        var definition = DB.Variables_GetVariableDefinition(id);
        Assert.Equal("two", definition.Value_Text);
        Assert.Equal(Domains.VariableScope.Environment, definition.Scope_Code);
        Assert.Equal("vardefs-" + suffix, definition.Environment_Name);
        Assert.Equal(Domains.VariableScope.Global, DB.Variables_GetVariableDefinition(globalId).Scope_Code);

        DB.Variables_DeleteVariableDefinition(id);
        Assert.Null(DB.Variables_GetVariableDefinition(id));
        Assert.Contains(DB.Variables_GetVariableDefinitions(), d => d.VariableDefinition_Id == globalId);
    }
}
