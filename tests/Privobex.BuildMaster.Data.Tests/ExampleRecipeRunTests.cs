using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMasterExtensions.Tutorials.Database;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The example extension's recipe (017) run on a new application and two-step workflow, through the older
/// calls it makes: the releases of the workflow, the providers, the change scripts (run on both databases), the
/// build pushed through both environments and its note, its four plans with their older actions (014), and release 1.1's build.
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
    public void RecipeCreatesReleasesScriptsBuildsAndPlansOfTheWorkflow()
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
        recipe.Execute();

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
        Assert.Equal(["Execute Change Scripts/Execute Database Change Scripts", "Save All Change Scripts/Download Change Scripts", "Save All Change Scripts/Create Build Artifact",
            "Save Current Change Scripts/Download Change Scripts", "Save Current Change Scripts/Create Build Artifact"],
            StoredProcs.Plans_GetPlansInApplications(appId, environments[0], null).Execute().Select(p => p.ActionGroup_Name + "/" + p.ActionType_Name));
        var providerId = StoredProcs.DatabaseChangeScripts_GetDatabaseProviders(appId, environments[1]).ExecuteDataRow()["Provider_Id"];
        var secondPlan = Assert.Single(StoredProcs.Plans_GetPlansInApplications(appId, environments[1], null).Execute());
        Assert.Equal(("Execute Change Scripts", "Execute the release's change scripts through database provider " + providerId + "."), (secondPlan.ActionGroup_Name, secondPlan.Action_Description));
        Assert.Equal("1.1", StoredProcs.Builds_GetBuild(appId, "1.1", "1").ExecuteDataRow()["Release_Number"]);
    }
}
