namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// An application-creating recipe for which the host also asks for the new application's release and
/// build number schemes.
/// </summary>
public interface IExtendedApplicationCreatingRecipe : IApplicationCreatingRecipe
{
    string ReleaseNumberScheme { get; set; }
    string BuildNumberScheme { get; set; }
}
