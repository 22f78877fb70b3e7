namespace Privobex.BuildMaster.Extensibility.Providers.SourceControl;

/// <summary>
/// A provider for a source control system.
/// </summary>
public abstract class SourceControlProviderBase : ProviderBase
{
}
