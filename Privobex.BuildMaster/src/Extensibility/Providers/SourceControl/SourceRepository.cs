namespace Privobex.BuildMaster.Extensibility.Providers.SourceControl;

/// <summary>
/// One repository of a source control provider that serves several: a name and the remote URL (or
/// path relative to the provider's root) that shares the provider's connection settings.
/// </summary>
public sealed class SourceRepository
{
    public string Name { get; set; }
    public string RemoteUrl { get; set; }
}
