namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// How many environments the workflow a recipe creates must have.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class WorkflowCreatingRequirementsAttribute : Attribute
{
    public int MinimumEnvironmentCount { get; set; }
    public int MaximumEnvironmentCount { get; set; } = int.MaxValue;
}
