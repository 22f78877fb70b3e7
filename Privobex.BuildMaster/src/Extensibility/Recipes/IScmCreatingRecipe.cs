using Privobex.BuildMaster.Extensibility.Providers.SourceControl;

namespace Privobex.BuildMaster.Extensibility.Recipes;

/// <summary>
/// A recipe that needs a source control provider of the given name: the host creates it from
/// <see cref="InstantiateSourceControlProvider"/> when none of that name exists, and hands over its id.
/// </summary>
public interface IScmCreatingRecipe
{
    string SourceControlProviderName { get; }
    int ScmProviderId { get; set; }
    SourceControlProviderBase InstantiateSourceControlProvider();
}
