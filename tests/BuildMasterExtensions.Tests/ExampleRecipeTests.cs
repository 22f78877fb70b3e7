using System.Reflection;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Recipes;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// The example extension (017) as the program loads it from the extensions folder: its recipe is one
/// of the manager's components, with the name and workflow requirements it declares.
/// </summary>
public sealed class ExampleRecipeTests : IClassFixture<ExtensionsFixture>
{
    [Fact]
    public void ExampleRecipeIsListedAfterLoad()
    {
        var recipe = Assert.Single(ExtensionsManager.GetComponentsByBaseClass<RecipeBase>(), c => c.ExtensionName == ExtensionsFixture.ExampleName);

        Assert.Equal("Privobex.BuildMasterExtensions.Tutorials.Database.DatabaseExampleRecipe", recipe.ComponentType.FullName);
        Assert.Equal("Whiskey Menu", recipe.ComponentType.GetCustomAttribute<RecipePropertiesAttribute>().Name);
        Assert.Equal(2, recipe.ComponentType.GetCustomAttribute<WorkflowCreatingRequirementsAttribute>().MinimumEnvironmentCount);
    }
}
