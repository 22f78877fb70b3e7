namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe that operates on a build of a release, which the host asks for and hands over.
/// </summary>
public interface IBuildRecipe : IReleaseRecipe
{
    int BuildNumber { get; set; }
}
