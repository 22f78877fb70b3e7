namespace Privobex.BuildMaster.Extensibility.BuildImporters;

/// <summary>
/// A build importer that names the number of the build it imports (a scheduled build or a created
/// build takes it when no number was asked for).
/// </summary>
public interface ICustomBuildNumberProvider
{
    string BuildNumber { get; }
}
