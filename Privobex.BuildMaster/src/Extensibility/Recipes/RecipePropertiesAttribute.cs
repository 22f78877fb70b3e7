namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// Names a recipe, describes it and says where it is offered.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class RecipePropertiesAttribute : ExtensionPropertiesAttribute
{
    public RecipePropertiesAttribute(string name, string description, RecipeScopes recipeScope)
        : base(name, description)
    {
        this.RecipeScope = recipeScope;
    }

    public RecipeScopes RecipeScope { get; }
}
