using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.IssueTrackers;

namespace Privobex.BuildMaster.Pipelines.Events;

/// <summary>
/// The issues an event listener enumerates: a query filter, with the application and environment of
/// the context credentials are resolved in.
/// </summary>
public sealed class IssuesEnumerationContext : IIssuesEnumerationContext
{
    private readonly ICredentialResolutionContext credentialContext;

    public IssuesEnumerationContext(IssuesQueryFilter filter, ICredentialResolutionContext credentialContext)
    {
        this.Filter = filter;
        this.credentialContext = credentialContext;
    }

    public IssuesQueryFilter Filter { get; }
    public int? EnvironmentId => this.credentialContext?.EnvironmentId;
    public int? ApplicationId => this.credentialContext?.ApplicationId;
}
