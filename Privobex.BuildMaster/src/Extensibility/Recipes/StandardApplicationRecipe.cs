namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// Creates an application with a workflow through the environments in the order the user picks;
/// the host creates both, and the recipe adds the first release on that workflow.
/// </summary>
[RecipeProperties("Standard Application", "Creates an application, a workflow through the environments in the order given, and its first release.", RecipeScopes.None)]
[WorkflowCreatingRequirements(MinimumEnvironmentCount = 1)]
public sealed class StandardApplicationRecipe : RecipeBase, IApplicationCreatingRecipe, IWorkflowCreatingRecipe
{
    public string ApplicationName { get; set; }
    public string ApplicationGroup { get; set; }
    public int ApplicationId { get; set; }
    public string WorkflowName { get; set; }
    public int[] WorkflowSteps { get; set; }
    public int WorkflowId { get; set; }

    public override void Execute()
    {
        Data.StoredProcs.Releases_CreateOrUpdateRelease(this.ApplicationId, "0.0.0", this.WorkflowId, null, null, null, null).ExecuteNonQuery();
    }
}
