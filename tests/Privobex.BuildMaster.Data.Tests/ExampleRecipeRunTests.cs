using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMasterExtensions.Tutorials.Database;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The example extension's recipe (017) run on a new application and two-step workflow, through the older
/// calls it makes: the releases of the workflow, the providers, the change scripts (run on both databases), the
/// build pushed through both environments and its note, and the first plan. Its first action names an action
/// type the first commit does not hold, where the run stops.
/// </summary>
public sealed class ExampleRecipeRunTests
{
    [ProviderProperties("Example database", "Records the change scripts it runs.")]
    public sealed class RecordingDatabaseProvider : DatabaseProviderBase, IChangeScriptProvider
    {
        public static readonly List<(string ConnectionString, long Release, string Script)> Executed = [];
        public override void ValidateConnection() { }
        public bool IsDatabaseInitialized() => true;
        public void InitializeDatabase() { }
        public void ExecuteChangeScript(long numericReleaseNumber, int scriptId, string scriptName, string scriptText)
        {
            lock (Executed)
                Executed.Add((this.ConnectionString, numericReleaseNumber, scriptName));
        }
    }

    [Fact]
    public void RecipeCreatesReleasesScriptsBuildAndFirstPlanOfTheWorkflow()
    {
        string NewName() => "recipe-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication(NewName()).Value;
        var environments = new[] { DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName()).Value, DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName()).Value };
        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute().Value;
        foreach (var environmentId in environments)
            StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, environmentId).ExecuteNonQuery();
        var connection1 = NewName();

        var recipe = new DatabaseExampleRecipe
        {
            ApplicationId = appId, WorkflowId = workflowId, WorkflowSteps = environments, DatabaseProviderType = typeof(RecordingDatabaseProvider),
            ConnectionString1 = connection1, ConnectionString2 = NewName()
        };
        var error = Assert.Throws<TypeLoadException>(recipe.Execute);
        Assert.Contains("ExecuteDatabaseChangeScriptsAction", error.Message);

        var release = StoredProcs.Releases_GetRelease(appId, "1.0").Execute().Releases_Extended.Single();
        Assert.Equal(workflowId, release.Workflow_Id);
        Assert.Equal(("Database", "I"), DB.Releases_GetReleaseDeployables(appId, release.Release_Id).Select(d => (d.Deployable_Name, d.InclusionType_Code)).Single());
        Assert.Equal(release.Release_Sequence, StoredProcs.Releases_GetSortableReleaseNumber(appId, "1.0", null).Execute().Value);
        Assert.Equal(["1.0/CreateWhiskeysTable", "1.0/InsertWhiskeys", "1.1/AddPriceColumn"],
            StoredProcs.DatabaseChangeScripts_GetChangeScripts(appId, null, "N", null).Execute().Select(s => s.Release_Number + "/" + s.Script_Name));
        Assert.Equal(environments, StoredProcs.DatabaseChangeScripts_GetDatabaseProviders(appId, null).Execute().Select(p => p.Environment_Id.Value).OrderBy(i => i));
        lock (RecordingDatabaseProvider.Executed)
            Assert.Equal([(connection1, release.Release_Sequence, "CreateWhiskeysTable"), (connection1, release.Release_Sequence, "InsertWhiskeys")],
                RecordingDatabaseProvider.Executed.Where(x => x.ConnectionString == connection1));

        var buildId = (int)StoredProcs.Builds_GetBuild(appId, "1.0", "1").ExecuteDataRow()["Build_Id"];
        Assert.Equal(["Completed", "Completed"], StoredProcs.Builds_GetPromotions(buildId).Execute().Select(p => p.PromotionStatus_Name));
        Assert.Contains("older", Assert.Single(StoredProcs.Releases_GetReleaseNotes(release.Release_Id, null).Execute()).Notes_Text);
        Assert.Equal("Execute Change Scripts", Assert.Single(StoredProcs.Plans_GetPlansInApplications(appId, environments[0], null).Execute()).ActionGroup_Name);
    }
}
