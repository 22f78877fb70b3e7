using Privobex.Documentation;

namespace Privobex.BuildMaster.Extensibility.IssueTrackerConnections;

/// <summary>
/// An application's settings for an issue tracker (which of its issues belong to the application),
/// stored as persisted-object XML.
/// </summary>
public abstract class IssueTrackerApplicationConfigurationBase : IExtensible
{
    /// <summary>
    /// The settings in words, shown on the application's issue tracking page.
    /// </summary>
    public abstract RichDescription GetDescription();
}
