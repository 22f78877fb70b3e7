namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe that operates on an existing workflow, which the host asks for.
/// </summary>
public interface IWorkflowRecipe
{
}
