namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe that operates on a release of an existing application, which the host asks for and hands over.
/// </summary>
public interface IReleaseRecipe : IApplicationRecipe
{
    string ReleaseNumber { get; set; }
}
