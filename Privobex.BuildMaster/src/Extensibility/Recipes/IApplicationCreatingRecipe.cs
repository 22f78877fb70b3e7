namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe for which the host creates an application first and hands over its name, id and group.
/// </summary>
public interface IApplicationCreatingRecipe
{
    string ApplicationName { get; set; }
    string ApplicationGroup { get; set; }
    int ApplicationId { get; set; }
}
