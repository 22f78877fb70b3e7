using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Extensibility.Recipes;
using Privobex.Data;
using Privobex.Extensions.Postgres.Legacy;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// The older model's PostgreSQL provider (stubs/Postgres) as the example extension's recipe (017, loaded from the
/// extensions folder) uses it: its editor sets both new databases up, the recipe stores the providers and runs release
/// 1.0's change scripts on both through them, and goes on to its plans and release 1.1's build.
/// </summary>
public sealed class PostgresDatabaseProviderTests : IClassFixture<ExtensionsFixture>
{
    [Fact]
    public void ExampleRecipeRunsItsChangeScriptsOnBothDatabases()
    {
        string NewName() => "pgrecipe-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(NewName()).Value;
        var environments = new[] { DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName()).Value, DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName()).Value };
        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute().Value;
        foreach (var environmentId in environments)
            StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, environmentId).ExecuteNonQuery();
        var databases = new[] { PostgresDatabaseConnectionTests.NewDatabase(), PostgresDatabaseConnectionTests.NewDatabase() };
        // what the recipe's editor does before saving
        foreach (var database in databases)
        {
            IChangeScriptProvider provider = new PostgresDatabaseProvider { ConnectionString = database };
            Assert.False(provider.IsDatabaseInitialized());
            provider.InitializeDatabase();
        }

        var recipeType = ExtensionsManager.GetComponentsByBaseClass<RecipeBase>().Single(c => c.ExtensionName == ExtensionsFixture.ExampleName).ComponentType;
        var recipe = (RecipeBase)Activator.CreateInstance(recipeType);
        foreach (var (name, value) in new (string, object)[] { ("ApplicationId", appId), ("WorkflowId", workflowId), ("WorkflowSteps", environments),
            ("DatabaseProviderType", typeof(PostgresDatabaseProvider)), ("ConnectionString1", databases[0]), ("ConnectionString2", databases[1]) })
            recipeType.GetProperty(name).SetValue(recipe, value);
        recipe.Execute();

        // the providers it stored, recreated from their rows, ran release 1.0's scripts on both databases
        foreach (var database in databases)
        {
            Assert.Equal(3L, PostgresDatabaseConnectionTests.Scalar(database, "SELECT count(*) FROM Whiskeys"));
            Assert.Equal(2L, PostgresDatabaseConnectionTests.Scalar(database, "SELECT count(*) FROM \"__BuildMaster_DbSchemaChanges\" WHERE \"Success_Indicator\""));
        }
    }
}
