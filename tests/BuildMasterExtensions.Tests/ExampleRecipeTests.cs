using System.Reflection;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.PowerShell;
using Privobex.BuildMaster.Extensibility.Recipes;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// The example extension (017) as the program loads it from the extensions folder: its recipe is one
/// of the manager's components, with the name and workflow requirements it declares, and its editor builds.
/// </summary>
public sealed class ExampleRecipeTests : IClassFixture<ExtensionsFixture>
{
    [Fact]
    public void ExampleRecipeIsListedAfterLoad()
    {
        var recipe = Assert.Single(ExtensionsManager.GetComponentsByBaseClass<RecipeBase>(), c => c.ExtensionName == ExtensionsFixture.ExampleName);

        Assert.Equal("Privobex.BuildMasterExtensions.Tutorials.Database.DatabaseExampleRecipe", recipe.ComponentType.FullName);
        Assert.Equal("Whiskey Menu", recipe.Name); // as the create application page titles it
        Assert.Equal(2, recipe.ComponentType.GetCustomAttribute<WorkflowCreatingRequirementsAttribute>().MinimumEnvironmentCount);
    }

    /// <summary>Its editor scans every loaded assembly's types for database providers: the PowerShell agent's load too once
    /// a PowerShell server's connection was tried (PowerShell itself does not run here).</summary>
    [Fact]
    public async Task ExampleRecipeEditorBuildsAfterAPowerShellAgentWasUsed()
    {
        await Assert.ThrowsAnyAsync<Exception>(() => AgentConnectionFactory.CreateConnectionAsync(new PowerShellAgent { ServerName = "127.0.0.1" }, true, default).AsTask());
        var recipe = Assert.Single(ExtensionsManager.GetComponentsByBaseClass<RecipeBase>(), c => c.ExtensionName == ExtensionsFixture.ExampleName);
        var editor = (Control)Activator.CreateInstance(recipe.ComponentType.GetCustomAttribute<Privobex.BuildMaster.Web.Controls.CustomEditorAttribute>().EditorType);

        editor.FindControl("none"); // builds its child controls, as the editor host does

        Assert.NotEqual(0, editor.Controls.Count);
    }
}
