namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe that operates on an existing application, which the host asks for and hands over.
/// </summary>
public interface IApplicationRecipe
{
    int ApplicationId { get; set; }
}
