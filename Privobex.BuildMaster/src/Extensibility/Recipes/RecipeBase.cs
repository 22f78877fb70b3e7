namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe: a component that, once its editor and the host have filled in its properties, creates
/// objects (applications, workflows, releases, plans, ...) in one run.
/// </summary>
public abstract class RecipeBase : IExtensible
{
    /// <summary>
    /// Where the web application goes once the recipe has run; null for the host's default page.
    /// </summary>
    public string RedirectUrl { get; protected set; }

    /// <summary>
    /// Runs the recipe.
    /// </summary>
    public abstract void Execute();
}
