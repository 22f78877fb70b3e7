namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// Creates an application and nothing else: no deployables, workflows, plans or releases. The host
/// creates the application from the name and group the user gives.
/// </summary>
[RecipeProperties("Empty Application", "Creates an application with no deployables, no workflows, no deployment plans and no releases.", RecipeScopes.None)]
public sealed class EmptyApplicationRecipe : RecipeBase, IApplicationCreatingRecipe
{
    public string ApplicationName { get; set; }
    public string ApplicationGroup { get; set; }
    public int ApplicationId { get; set; }

    public override void Execute()
    {
    }
}
