namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe for which the host creates a workflow first (its environments in order) and hands over
/// its name, steps and id; the application is the one the recipe works on.
/// </summary>
public interface IWorkflowCreatingRecipe
{
    int ApplicationId { get; set; }
    string WorkflowName { get; set; }
    int[] WorkflowSteps { get; set; }
    int WorkflowId { get; set; }
}
