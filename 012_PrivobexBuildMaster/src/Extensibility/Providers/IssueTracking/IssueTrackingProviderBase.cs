namespace Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

/// <summary>
/// A provider for an issue tracker.
/// </summary>
public abstract class IssueTrackingProviderBase : ProviderBase
{
}
