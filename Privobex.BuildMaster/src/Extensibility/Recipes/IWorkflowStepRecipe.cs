namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe that operates on one step of an existing workflow, which the host asks for.
/// </summary>
public interface IWorkflowStepRecipe : IWorkflowRecipe
{
}
